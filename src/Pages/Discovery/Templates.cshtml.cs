/*
 * Renders a read-only page that describes what authenticated discovery scans collect for each
 * protocol: WinRM/WMI, SNMPv3 and SSH. ExecuteAsync sets the title, writes a header and renders
 * one "Back to discovery" link through AnchorTagHelper. It then writes a fixed block of HTML
 * listing the queries and fields of each template. No model data or request input changes the
 * output. The tag helper fields are state shared during one render: the scope manager is created
 * on first use, and each tag helper element must be enclosed by a Begin call and a matching End
 * call. The properties marked with RazorInject are set by the framework before ExecuteAsync runs.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Razor;
using Microsoft.AspNetCore.Razor.Runtime;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.Http;

namespace DravoZa.Pages.Discovery
{
    #line hidden
    /// <summary>
    /// The Identifier metadata ties this class to the page path
    /// "/Pages/Discovery/Templates.cshtml", which is how the page is found for that route.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Pages/Discovery/Templates.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Pages_Discovery_Templates : global::Microsoft.AspNetCore.Mvc.RazorPages.Page
    {
        /// <summary>
        /// Holds the context of the tag helper element being rendered. Begin replaces it and End
        /// restores the previous one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null;
        /// <summary>
        /// Runs the process step of every tag helper added to the current context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily. It passes the page's start and end writing-scope methods, so child
        /// content is written into a buffer instead of straight into the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Holds the anchor helper created for the single link on this page.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper;
        /// <summary>
        /// Wrapped in HtmlString, so the class value is written as is without HTML encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("secondary-button"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// A relative page name, which the anchor helper resolves against this page's folder to
        /// build the link target.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("asp-page", "Index", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Stores the page title under the "Title" key of ViewData.
            ViewData["Title"] = "Discovery collection templates";
            WriteLiteral(@"<header class=""page-top""><div><p class=""kicker"">Discovery</p><h1>Collection templates</h1><p class=""page-subtitle"">Review the protocol-specific inventory steps used by authenticated scans.</p></div>");
            // Opens a scope for an <a> element with both start and end tags. The lambda is the
            // element's child content and runs only when that content is requested. The long
            // string is the element's unique id within the page.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "951b699313e537d7ee58537b3e16a5255432ff8e3ab3dbb4e1f5308c87ccae294262", async() =>
            {
                WriteLiteral("Back to discovery");
            }
            );
            // The helper instance comes from the page's tag helper factory rather than being built
            // with new.
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.AnchorTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper);
            // Added as a plain HTML attribute, so it is copied to the output element unchanged.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Binds asp-page to the helper's Page property. AddTagHelperAttribute records it as a
            // helper attribute, so it is not written out as literal HTML; the helper builds the
            // href from it instead.
            __Microsoft_AspNetCore_Mvc_TagHelpers_AnchorTagHelper.Page = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper did not set its own content, the child lambda runs here and supplies
            // the link text.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished <a> element, with its generated href and class, to the response.
            Write(__tagHelperExecutionContext.Output);
            // End must follow every Begin. It pops this element's context so that any later or
            // enclosing tag helper sees its own context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the header, then writes the summary cards and the per-protocol step catalog
            // as one literal split across joined strings. WriteLiteral emits it without encoding,
            // so any markup in these strings is sent exactly as written.
            WriteLiteral("</header>\n<section class=\"overview-inventory\"><div class=\"overview-section-heading\"><div><p class=\"kicker\">Default templates</p><h2>What authenticated scans collect</h2></div></div><div class=\"overview-summary-grid\"><article class=\"overview-summary-card\"><span class=\"app-icon icon-shield-user\"></span><div><small>WinRM / WMI</small><strong>Windows inventory</strong><p>OS, hardware, network, neighbors, and installed software.</p></div></article><article class=\"overview-summary-card\"><span class=\"app-icon icon-server\"></span><div><small>SNMPv3</small><strong>Network inventory</strong><p>System OIDs, ARP, interfaces, MACs, and bridge forwarding table.</p></div></article><article class=\"overview-summary-card\"><span class=\"app-icon icon-key-round\"></span><div><small>SSH</small><strong>Linux inventory</strong><p>Hostname, OS, serial, interfaces, MACs, and neighbor table.</p></div></article></div></section>\n<section class=\"panel detail-panel template-catalog\"><div class=\"security-panel-heading\"><div><p class=\"kicker\">D" +
"efault collection structure</p><h2>Queries and collected fields</h2><p>Each item is bounded and protocol-specific. These are the baseline templates used by authenticated discovery.</p></div></div><div class=\"template-protocol\"><h3>WinRM / WMI <span>Windows inventory</span></h3><div class=\"template-step\"><code>Win32_OperatingSystem</code><span>Operating system caption</span></div><div class=\"template-step\"><code>Win32_ComputerSystem</code><span>Hostname and manufacturer</span></div><div class=\"template-step\"><code>Win32_BIOS</code><span>Serial number</span></div><div class=\"template-step\"><code>Win32_NetworkAdapterConfiguration</code><span>Enabled IP addresses</span></div><div class=\"template-step\"><code>Win32_NetworkAdapter</code><span>Interface names and MAC addresses</span></div><div class=\"template-step\"><code>MSFT_NetNeighbor</code><span>Bounded neighbor observations</span></div><div class=\"template-step\"><code>StdRegProv · root/default</code><span>Reads DisplayName, DisplayVersion, and Publisher from b" +
"oth uninstall registry views. It does not call Win32_Product or trigger MSI consistency checks.</span></div></div><div class=\"template-protocol\"><h3>SNMPv3 <span>Network inventory and topology</span></h3><div class=\"template-step\"><code>sysDescr.0 / sysName.0</code><span>System identity</span></div><div class=\"template-step\"><code>ipNetToMedia</code><span>ARP and MAC observations for IP-to-MAC correlation</span></div><div class=\"template-step\"><code>IF-MIB</code><span>Interfaces and MAC addresses</span></div><div class=\"template-step\"><code>BRIDGE-MIB</code><span>Bridge-port and forwarding-table MACs</span></div><div class=\"template-step\"><code>Q-BRIDGE-MIB</code><span>VLAN-aware forwarding-table context</span></div><div class=\"template-step\"><code>LLDP-MIB / CISCO-CDP-MIB</code><span>Infrastructure neighbors and uplink detection. LLDP is standard; CDP is collected when a Cisco device exposes it.</span></div></div><div class=\"template-protocol\"><h3>SSH <span>Linux inventory</span></h3><div class=\"template-ste" +
"p\"><code>hostname · uname · DMI serial · /sys/class/net · ip neigh</code><span>Hostname, OS, serial, interfaces, MACs, and neighbors. Host-key pinning is required.</span></div></div></section>\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled in by the framework when the page is activated, before
        /// ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Pages_Discovery_Templates> Html { get; private set; } = default!;
        /// <summary>
        /// Casts the page context's ViewData to a dictionary typed for this page. The
        /// null-conditional operator makes it null when no PageContext is set.
        /// </summary>
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<Pages_Discovery_Templates> ViewData => (global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary<Pages_Discovery_Templates>)PageContext?.ViewData;
        /// <summary>
        /// The model type is this page class itself, so no separate page model supplies data.
        /// </summary>
        public Pages_Discovery_Templates Model => ViewData.Model;
    }
}
