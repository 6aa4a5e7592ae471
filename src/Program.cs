/*
 * Builds and starts the web host. It reads optional database and TLS settings files and registers
 * the inventory database for SQL Server or SQLite, cookie sign-in, the Administration policy and
 * the services. Before listening, it seeds the built-in Administrators role and admin account and
 * then runs the startup repair passes. Requests pass through static files, routing and
 * authentication, then a permission gate driven by PermissionRoutes, then authorization, Swagger
 * and the Razor pages.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
using DravoZa.Services;

[assembly: Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItem(typeof(DravoZa.Pages.Discovery.Pages_Discovery_Templates), "mvc.1.0.razor-page", "/Pages/Discovery/Templates.cshtml")]

var builder = WebApplication.CreateBuilder(args);
// These files are added after the default sources, so their keys override the same keys from
// environment variables or the command line. The database file is reread on change, but provider
// below is read only once, at startup.
builder.Configuration.AddJsonFile("appsettings.Database.json", optional: true, reloadOnChange: true);
builder.Configuration.AddJsonFile("appsettings.Tls.json", optional: true);

var databaseConfiguration = new DatabaseConfigurationService(builder.Configuration, builder.Environment);
// SQLite is used when no provider is set, and also for any value other than SqlServer in any
// letter case.
var provider = builder.Configuration["Database:Provider"] ?? "SQLite";
builder.Services.AddDbContext<CmdbDbContext>(options =>
{
    if (provider.Equals("SqlServer", StringComparison.OrdinalIgnoreCase))
        options.UseSqlServer(DatabaseConfigurationService.ResolveConnectionString(builder.Configuration, builder.Environment.ContentRootPath, provider));
    else
    {
        var connectionString = builder.Configuration.GetConnectionString("Cmdb") ?? "Data Source=cmdb.sqlite";
        // Only the data source is rewritten through ResolveSqlitePath, so the connection string's
        // other settings are kept.
        options.UseSqlite(new SqliteConnectionStringBuilder(connectionString) { DataSource = databaseConfiguration.ResolveSqlitePath(connectionString) }.ToString());
    }
});
var tlsConfiguration = new TlsConfigurationService(builder.Configuration, builder.Environment);
var tls = tlsConfiguration.GetSettings();
// With a certificate configured the program also listens for HTTPS on the saved port, beside the
// addresses it was started with (Kestrel's own default when none were given).
if (!string.IsNullOrWhiteSpace(tls.CertificatePath))
{
    builder.WebHost.UseUrls([.. (builder.Configuration["urls"] ?? "http://localhost:5000").Split(';'), $"https://*:{tls.HttpsPort}"]);
    builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
        https.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(tls.CertificatePath, tls.CertificatePassword)));
}
// Lets CmdbDbContext take the signed-in user's name for the audit logs it writes.
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton(databaseConfiguration);
builder.Services.AddSingleton(tlsConfiguration);
builder.Services.AddSingleton<PasswordService>();
builder.Services.AddHttpClient<EntraUserDirectoryService>();
builder.Services.AddSingleton<ApplicationUpdateService>();
builder.Services.AddScoped<PermissionAccess>();
// Scoped, so each request gets its own instances, which share that request's CmdbDbContext.
builder.Services.AddScoped<CmdbReportService>().AddScoped<CustomReportService>();
builder.Services.AddHostedService<BrowserLaunchService>();
builder.Services.AddRazorPages();
builder.Services.AddEndpointsApiExplorer();
builder.Services.AddSwaggerGen();
// A challenge redirects to the sign-in page and a forbid to /Denied.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => { options.LoginPath = "/Account/Login"; options.AccessDeniedPath = "/Denied"; });
// Passes only when the user is linked to the built-in role named Administrators. The database is
// queried on each check, so a role change counts from the next request.
builder.Services.AddAuthorization(options => options.AddPolicy("Administration", policy => policy.RequireAssertion(context =>
    context.Resource is HttpContext http && http.RequestServices.GetRequiredService<CmdbDbContext>().SystemUserRoles
        .Any(link => link.UserName == context.User.Identity!.Name && link.SystemRole.IsBuiltIn && link.SystemRole.Name == "Administrators"))));

var app = builder.Build();

// A scope of its own is needed because the context is scoped and no request exists yet.
await using (var scope = app.Services.CreateAsyncScope())
{
    var db = scope.ServiceProvider.GetRequiredService<CmdbDbContext>();
    // Creates the schema from the model when the database has none, and leaves an existing one
    // unchanged.
    await db.Database.EnsureCreatedAsync();
    var administrators = await db.SystemRoles.FirstOrDefaultAsync(role => role.IsBuiltIn && role.Name == "Administrators");
    if (administrators is null)
        db.SystemRoles.Add(administrators = new SystemRole { Name = "Administrators", Description = "Built-in role with every permission.", IsBuiltIn = true, Permissions = "*" });
    if (!await db.SystemUsers.AnyAsync(user => user.UserName == "admin" && user.Source == "BuiltIn"))
    {
        // Without Authentication:AdminPassword the account gets no hash, and the sign-in page
        // refuses it until one is set.
        var password = app.Configuration["Authentication:AdminPassword"];
        db.SystemUsers.Add(new SystemUser
        {
            UserName = "admin", DisplayName = "Administrator", Source = "BuiltIn",
            PasswordHash = string.IsNullOrEmpty(password) ? null : app.Services.GetRequiredService<PasswordService>().Hash(password)
        });
    }
    // The link is checked on its own, so a deleted admin link is put back on the next start even
    // when the role and user exist.
    if (!await db.SystemUserRoles.AnyAsync(link => link.UserName == "admin" && link.SystemRole == administrators))
        db.SystemUserRoles.Add(new SystemUserRole { UserName = "admin", SystemRole = administrators });
    // Goes through CmdbDbContext's override, so the seeded rows are audited under "system", there
    // being no request.
    await db.SaveChangesAsync();
}
// Each pass is awaited in turn, so requests arrive only after all have finished.
await AuditRedaction.ScrubHistoricalSecretsAsync(app.Services);
await RelationshipTaxonomyMigrationService.NormalizeAsync(app.Services);
await RelationshipIntegrityService.RemoveStaleAsync(app.Services);
await AssetOwnershipService.EnsureAllAsync(app.Services);
await databaseConfiguration.MigrateLegacyCredentialsAsync();

app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
// Every other request needs the permissions PermissionRoutes names for it: an anonymous user is
// sent to sign in, and a signed-in user who lacks one of them is refused.
app.Use(async (context, next) =>
{
    var request = context.Request;
    // Reading the form here buffers it, so the page can still bind it. ManageAction lets one page
    // require different permissions per action.
    var action = request.HasFormContentType ? (await request.ReadFormAsync())["ManageAction"].ToString() : "";
    // With neither entity nor report in the query, "assets" is passed as the subject.
    var required = PermissionRoutes.Required(request.Path, request.Method, request.Query["handler"].ToString(), action,
        request.Query["tab"].ToString(), request.Query["entity"].FirstOrDefault() ?? request.Query["report"].FirstOrDefault() ?? "assets");
    // An empty list lets the request through, leaving it to the page's own attributes.
    if (required.Length > 0 && context.User.Identity?.IsAuthenticated != true)
        await context.ChallengeAsync();
    else if (required.Length > 0 && !context.RequestServices.GetRequiredService<PermissionAccess>().CanAll(required))
        await context.ForbidAsync();
    else
        await next();
});
// Runs after the permission gate, so policies such as Administration are checked only on requests
// the gate let through.
app.UseAuthorization();
// Filters the Swagger document for each request by the caller's permissions.
app.UseSwagger(options => options.PreSerializeFilters.Add((document, request) =>
    PermissionSwaggerFilter.Apply(document, request.HttpContext.RequestServices.GetRequiredService<PermissionAccess>())));
app.UseSwaggerUI();
app.MapRazorPages();
app.Run();

/// <summary>The program's entry point, public so that tests can host it.</summary>
public partial class Program;
