using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;
using DravoZa.Models;
using DravoZa.Services;

namespace DravoZa.Tests;

public class PermissionTests
{
    /// <summary>
    /// The path and handler match regardless of case, a trailing slash and the method's case are
    /// ignored, and login needs nothing. An unknown Manage action maps to "&lt;Area&gt;.Denied" and
    /// an unknown path to "Denied".
    /// </summary>
    [Theory]
    [InlineData("/Teams", "POST", "AddMembers", "", "Teams.Read,Teams.Associate")]
    [InlineData("/contacts/", "POST", "addteams", "", "Contacts.Read,Contacts.Associate")]
    [InlineData("/Contacts", "POST", "Manage", "delete", "Contacts.Read,Contacts.Delete")]
    [InlineData("/Contacts", "POST", "Manage", "archive", "Contacts.Read,Contacts.Denied")]
    [InlineData("/Account/Login", "POST", "", "", "")]
    [InlineData("/Security/Tls", "POST", "CreateCsr", "", "Authentication.Read,Authentication.Update")]
    [InlineData("/Security/Users", "POST", "Upload", "", "Users.Read,Users.Denied")]
    [InlineData("/Assets/Print", "get", "", "", "Assets.Read,Assets.Denied")]
    [InlineData("/Nowhere", "GET", "", "", "Denied")]
    public void RoutesNameThePermissionsARequestNeeds(string path, string method, string handler, string action, string expected)
    {
        Assert.Equal(expected, string.Join(',', PermissionRoutes.Required(path, method, handler, action)));
    }

    [Fact]
    public void RoutesMapAssetTabsAndReportEntities()
    {
        // Tab handlers need Assets.Read first, then the permissions of the tab's own area.
        Assert.Equal(["Assets.Read", "Software.Read", "Software.Associate", "Software.Create"], PermissionRoutes.Required("/Assets/Details", "POST", "AddSoftware"));
        Assert.Equal(["Assets.Read", "Network.Read", "Network.Delete"], PermissionRoutes.Required("/Assets/Details", "POST", "RemoveIp"));
        Assert.Equal(["Assets.Read", "Teams.Read"], PermissionRoutes.Required("/Assets/Details", "GET", tab: "Teams"));
        // The report entity picks the area permission; "certificates" needs Certificates.Read.
        Assert.Equal(["Reports.Read", "Certificates.Read"], PermissionRoutes.Required("/Reports", "GET", "Download", entity: "certificates"));
        // API routes add Api.Use in front, then the report and entity permissions, in this order.
        Assert.Equal(["Api.Use", "Reports.Read", "Reports.Export", "Assets.Read"], PermissionRoutes.Required("/api/reports/asset-inventory/xlsx", "GET"));
    }

    [Fact]
    public async Task AccessGrantsTheRolesPermissionsStarButNeverDenied()
    {
        using var app = new TestApp();
        await app.SignInAsync();
        await app.DbAsync(db =>
        {
            db.SystemUserRoles.AddRange(
                new SystemUserRole { UserName = "ann", SystemRole = new SystemRole { Name = "Readers", Permissions = "Teams.Read, Contacts.Read" } },
                new SystemUserRole { UserName = "ann", SystemRole = new SystemRole { Name = "Auditors", Permissions = "Audit.Read,Teams.Denied" } });
            return db.SaveChangesAsync();
        });

        var admin = AccessFor(app, "admin");
        Assert.True(admin.CanAll(["Assets.Delete", "Api.Docs"]));
        Assert.False(admin.Can("Discovery.Denied"));
        var ann = AccessFor(app, "ann");
        Assert.True(ann.CanAll(["Teams.Read", "Contacts.Read", "Audit.Read"]));
        Assert.False(ann.Can("Teams.Update"));
        Assert.False(ann.Can("Teams.Denied"));
        Assert.False(AccessFor(app, null).Can("Teams.Read"));
    }

    [Fact]
    public async Task SwaggerFilterDropsOperationsAndEmptyPathsTheUserCannotUse()
    {
        using var app = new TestApp();
        await app.SignInAsync();
        await app.DbAsync(db =>
        {
            db.SystemUserRoles.Add(new SystemUserRole { UserName = "ann", SystemRole = new SystemRole { Name = "Readers", Permissions = "Teams.Read" } });
            return db.SaveChangesAsync();
        });
        // Ann holds only Teams.Read, so POST on teams is dropped, and the contacts path goes once
        // no operation is left.
        var document = new OpenApiDocument { Paths = [] };
        document.Paths["/api/teams"] = new OpenApiPathItem { Operations = new() { [HttpMethod.Get] = new(), [HttpMethod.Post] = new() } };
        document.Paths["/api/contacts"] = new OpenApiPathItem { Operations = new() { [HttpMethod.Get] = new() } };

        PermissionSwaggerFilter.Apply(document, AccessFor(app, "ann"));

        Assert.Equal(["/api/teams"], document.Paths.Keys);
        Assert.Equal([HttpMethod.Get], document.Paths["/api/teams"].Operations!.Keys);
    }

    /// <summary>The user's access as the program builds it for a request of theirs.</summary>
    private static PermissionAccess AccessFor(TestApp app, string? userName)
    {
        // A ClaimsIdentity with no authentication type counts as not authenticated.
        var identity = userName is null ? new ClaimsIdentity() : new ClaimsIdentity([new Claim(ClaimTypes.Name, userName)], "test");
        var context = new DefaultHttpContext { User = new ClaimsPrincipal(identity), RequestServices = app.Services.CreateScope().ServiceProvider };
        // Set before resolving, so the PermissionAccess taken from this scope next finds this
        // context.
        context.RequestServices.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        return context.RequestServices.GetRequiredService<PermissionAccess>();
    }
}
