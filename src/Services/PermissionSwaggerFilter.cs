/*
 * Trims an OpenAPI document to the operations a given access set allows: an operation is removed
 * when its required permissions, other than Api.Use, are not all granted, and a path left with no
 * operations is dropped.
 */
using Microsoft.OpenApi;
using System.Net.Http;

namespace DravoZa.Services;

public static class PermissionSwaggerFilter
{
    public static void Apply(OpenApiDocument document, PermissionAccess access)
    {
        // Both loops walk copies made by ToList, so operations and paths can be removed from the
        // live collections without breaking enumeration.
        foreach (var path in document.Paths.ToList())
        {
            foreach (var operation in (path.Value.Operations?.ToList() ?? []))
            {
                var all = PermissionRoutes.Required(
                        path.Key,
                        operation.Key.ToString().ToUpperInvariant(),
                        "",
                        "",
                        "",
                        "assets")
                    .Where(permission => !permission.Equals("Api.Use", StringComparison.Ordinal))
                    .ToArray();
                if (!access.CanAll(all))
                {
                    path.Value.Operations?.Remove(operation.Key);
                }
            }

            // A null operation map counts as empty, so that path is removed too.
            if (path.Value.Operations is null || path.Value.Operations.Count == 0)
            {
                document.Paths.Remove(path.Key);
            }
        }
    }
}
