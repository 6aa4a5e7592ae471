/*
 * Maps an HTTP request to the permission names it needs, written as "Resource.Operation" strings.
 * Required normalizes its inputs and returns an empty array for public pages. It sends /api/ paths
 * to Api and otherwise picks a rule set by the first path segment, usually pairing a Read
 * permission with one derived from the handler name. Resource and ReportResource turn route or
 * entity keys into resource names and yield "Denied" for unknown keys. Api calls back into
 * Required for import writes.
 */
namespace DravoZa.Services;

public static class PermissionRoutes
{
    public static string[] Required(string path, string method, string handler = "", string action = "", string tab = "", string entity = "assets")
    {
        // Trailing slashes are trimmed and the strings are lowercased, so "/Assets/" and "/assets"
        // match the same rule; method is not lowercased, so only uppercase "GET" or "HEAD" counts
        // as a read.
        path = path.TrimEnd('/').ToLowerInvariant();
        handler = handler.ToLowerInvariant();
        action = action.ToLowerInvariant();
        tab = tab.ToLowerInvariant();
        var read = method is "GET" or "HEAD";
        // An empty array means no permission is needed; these checks run before the module lookup,
        // so they take precedence over every later rule.
        if (path.StartsWith("/account/") || path is "/error" or "/privacy" or "/denied") return [];
        // The root "/" becomes "" after TrimEnd, so it lands here.
        if (path is "" or "/index") return ["Overview.Read"];
        if (path == "/about") return ["Database.Read"];
        if (path.StartsWith("/swagger")) return ["Api.Docs"];
        if (path.StartsWith("/api/")) return Api(path, method);
        // The first non-empty segment selects the module, e.g. "/assets/details" gives "assets";
        // an empty path never gets here.
        var module = path.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        if (module == "discovery")
        {
            if (path.EndsWith("/credentials"))
                return read ? ["Credentials.Read"] : ["Credentials.Read", "Credentials.Update"];
            // Reads need Export only for the "export" handler; writes map the handler to an
            // operation, so an unknown POST handler yields "Discovery.Denied".
            var operation = read ? handler == "export" ? "Export" : "Read" : handler switch { "scan" => "Run", "upload" => "Upload", "cancel" => "Cancel", "import" => "Import", _ => "Denied" };
            return ["Discovery.Read", $"Discovery.{operation}"];
        }
        if (module == "security")
        {
            // The section comes from the last segment, so "/security/roles" gives "Roles", while
            // "/security" alone gives "security" and therefore "Denied".
            var section = path.Split('/', StringSplitOptions.None).Last() switch { "roles" => "Roles", "users" => "Users", "auth" or "tls" => "Authentication", "database" => "Database", "updates" => "Updates", "audit" => "Audit", _ => "Denied" };
            // "upload" and "apply" count only in the Updates section; in any other section they
            // fall through to "Denied".
            var access = read ? (handler == "schema" ? "Export" : "Read") : handler switch { "addrole" or "addlocal" or "importentra" => "Create", "upload" when section == "Updates" => "Upload", "apply" when section == "Updates" => "Apply", "restart" or "toggle" or "updaterole" or "save" or "createcsr" or "importcsrcertificate" => "Update", "savecredential" or "deletecredential" => "Credentials", "delete" or "deleterole" => "Delete", "assignuser" or "removeuser" => "Assign", "loadentra" => "Read", _ => "Denied" };
            return [$"{section}.Read", $"{section}.{access}"];
        }
        if (module == "import")
        {
            var target = Resource(entity);
            if (read) return ["Imports.Read"];
            // Preview needs only read on the target, while any other write handler is treated as a
            // commit, e.g. entity "contacts" adds Contacts.Read, Contacts.Create and
            // Contacts.Update.
            return handler == "preview" ? ["Imports.Read", "Imports.Preview", $"{target}.Read"] : ["Imports.Read", "Imports.Commit", $"{target}.Read", $"{target}.Create", $"{target}.Update"];
        }
        if (module == "reports")
        {
            // Only the download handlers also check the report's underlying resource through
            // ReportResource.
            if (read) return handler is "download" or "downloadcustom" ? ["Reports.Read", $"{ReportResource(entity)}.Read"] : ["Reports.Read"];
            var operation = handler switch { "savecustom" or "savelayout" => "Create", "deletecustom" => "Delete", _ => "Denied" };
            return ["Reports.Read", $"Reports.{operation}"];
        }
        if (module == "relationships" && path.EndsWith("/associate", StringComparison.Ordinal))
            return read ? ["Relationships.Read"] : ["Relationships.Read", "Relationships.Create"];
        // Reached only by modules without a special rule above; an unmapped module such as "foo"
        // returns the single "Denied" entry.
        var resource = Resource(module);
        if (resource == "Denied") return ["Denied"];
        if (module == "assets" && path.Contains("/details"))
        {
            if (!read && handler == "discover") return ["Assets.Read", "Discovery.Read", "Discovery.Run"];
            if (read && handler == "scanstatus") return ["Assets.Read", "Discovery.Read"];
            // For reads the tab value selects the section; for writes the handler name does, and
            // unlisted handlers fall back to "summary".
            var section = read ? tab : handler switch { "addip" or "removeip" or "adddns" or "removedns" => "network", "addfailover" or "removefailover" => "failover", "addapplication" or "removeapplication" => "applications", "addsoftware" or "removesoftware" => "software", "addcertificate" or "removecertificate" => "certificates", "addrelationship" or "removerelationship" => "relationships", "addport" or "removeport" => "services", "addteam" or "removeteam" => "teams", "addcontact" or "removecontact" => "contacts", "updatehardware" => "hardware", _ => "summary" };
            // Summary-like sections need only Assets rights, and a write there is allowed only for
            // "update" or "updatehardware".
            if (section is "summary" or "" or "verification" or "hardware")
                return read ? ["Assets.Read"] : handler == "update" || handler == "updatehardware" ? ["Assets.Read", "Assets.Update"] : ["Denied"];
            var detail = Resource(section);
            if (read) return ["Assets.Read", $"{detail}.Read"];
            // Network rows are created or deleted directly, while other sections link records and
            // need Associate, e.g. "addsoftware" gives Software.Read, Software.Associate and
            // Software.Create.
            var operation = section == "network" ? handler.StartsWith("remove") ? "Delete" : "Create" : "Associate";
            var result = new List<string> { "Assets.Read", $"{detail}.Read", $"{detail}.{operation}" };
            if (section is "applications" or "software" or "certificates" or "failover" && handler.StartsWith("add")) result.Add($"{detail}.Create");
            if (section == "relationships") result.Add("Relationships." + (handler.StartsWith("remove") ? "Delete" : "Create"));
            return result.ToArray();
        }
        // A delete preview is a read request but already requires Delete on the resource.
        if (read) return handler == "deletepreview" ? [$"{resource}.Read", $"{resource}.Delete"] : [$"{resource}.Read"];
        // The "manage" handler defers to the action value to choose between Delete and Associate.
        var write = handler switch { "add" => "Create", "update" or "bulkupdate" or "bulkedit" => "Update", "delete" => "Delete", "associate" or "addmembers" or "addteams" => "Associate", "manage" => action == "delete" ? "Delete" : action == "associate" ? "Associate" : "Denied", _ => "Denied" };
        return [$"{resource}.Read", $"{resource}.{write}"];
    }

    /// <summary>
    /// Several route and table names share one resource; anything else becomes "Denied", which
    /// callers embed as "Denied.Read" and similar.
    /// </summary>
    public static string Resource(string key) => key.ToLowerInvariant() switch { "assets" => "Assets", "asset-ip-addresses" or "dns-records" or "network" => "Network", "failover" or "failover-groups" or "failover-members" => "Failover", "application-assets" or "applications" => "Applications", "businessservices" or "business-services" or "business-service-applications" => "BusinessServices", "software" or "software-releases" or "software-installations" => "Software", "certificates" or "certificate-deployments" => "Certificates", "relationship-map" or "relationships" => "Relationships", "locations" => "Locations", "asset-teams" or "teams" => "Teams", "contacts" or "asset-contacts" => "Contacts", "asset-ports" or "services" or "network-services" or "ports" => "Services", "documentation" or "documentation-links" => "Documentation", _ => "Denied" };
    /// <summary>
    /// Report names not listed here fall back to Resource, so unknown keys still end as "Denied".
    /// </summary>
    static string ReportResource(string key) => key.ToLowerInvariant() switch { "asset-inventory" or "assets" => "Assets", "software-versions" or "software" => "Software", "certificate-expiration" or "certificates" => "Certificates", "relationship-map" or "relationships" => "Relationships", _ => Resource(key) };
    static string[] Api(string path, string method)
    {
        // segments[0] is "api", so index 1 holds the resource, e.g. "/api/assets/5" gives
        // "assets".
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var resource = segments.ElementAtOrDefault(1) ?? "";
        var read = method is "GET" or "HEAD";
        if (resource == "permissions") return ["Api.Use", "Roles.Read"];
        if (resource == "lookups") return ["Api.Use", "Overview.Read"];
        if (resource == "database" && path.Contains("/credentials", StringComparison.OrdinalIgnoreCase))
        {
            return ["Api.Use", "Database.Read", "Database.Credentials"];
        }
        if (resource == "reports")
            return segments.Length <= 3 ? ["Api.Use", "Reports.Read"] : ["Api.Use", "Reports.Read", "Reports.Export", $"{ReportResource(segments[2])}.Read"];
        if (resource == "imports")
        {
            // Writes reuse Required's import rule through a synthetic POST to "/Import", choosing
            // preview when the last segment is "preview", then append Api.Use.
            return read ? ["Api.Use", "Imports.Read"] : Required("/Import", "POST", segments.Last() == "preview" ? "preview" : "commit", entity: segments.ElementAtOrDefault(2) ?? "assets").Append("Api.Use").ToArray();
        }
        if (resource is "roles" or "users" or "entra" or "user-roles" or "audit-logs" or "auth" or "database")
        {
            var security = resource switch { "roles" or "user-roles" => "Roles", "users" or "entra" => "Users", "auth" => "Authentication", "database" => "Database", _ => "Audit" };
            // Writes to user-roles always count as Assign; otherwise DELETE and POST map to Delete
            // and Create, and any other verb to Update.
            var operation = read ? path.Contains("/schema/") ? "Export" : "Read" : resource == "user-roles" ? "Assign" : method == "DELETE" ? "Delete" : method == "POST" ? "Create" : "Update";
            return ["Api.Use", $"{security}.Read", $"{security}.{operation}"];
        }
        var detail = Resource(resource);
        // Join-table resources need Associate for every write method, whatever the verb.
        var write = resource == "application-assets" || resource == "software-installations" || resource == "certificate-deployments" || resource == "asset-teams" || resource == "asset-contacts" || resource == "failover-members" ? "Associate" : method == "DELETE" ? "Delete" : method == "POST" ? "Create" : "Update";
        return ["Api.Use", $"{detail}.Read", $"{detail}.{(read ? "Read" : write)}"];
    }
}
