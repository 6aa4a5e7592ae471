using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace DravoZa.Services;

/// <summary>An update package unpacked under updates/staged, ready to apply.</summary>
public sealed record StagedUpdate(string Version, DateTime StagedAt);

/// <summary>A copy of the application folder made under updates/backups before an update.</summary>
public sealed record UpdateBackup(string Name, DateTime CreatedAt);

/// <summary>
/// Stages verified update packages under the content root's updates folder and applies them
/// through a Windows PowerShell helper. A package is a .zip holding update.json,
/// <c>{"version": "1.2.0", "files": {"DravoZa.dll": "&lt;SHA-256 hex&gt;", ...}}</c>, and the files it lists.
/// </summary>
public sealed partial class ApplicationUpdateService(IWebHostEnvironment environment)
{
    private string Root => Path.Combine(environment.ContentRootPath, "updates");
    private string StagedRoot => Path.Combine(Root, "staged");
    private string BackupRoot => Path.Combine(Root, "backups");

    [GeneratedRegex("^[A-Za-z0-9][A-Za-z0-9._-]*$")]
    private static partial Regex PlainName();

    private sealed record Manifest(string? Version, Dictionary<string, string>? Files);

    /// <summary>
    /// Checks the package against its manifest and unpacks the listed files into
    /// updates/staged/&lt;version&gt;, replacing an earlier staging of that version. A package that
    /// fails a check is refused with an ArgumentException.
    /// </summary>
    public async Task<StagedUpdate> StageAsync(IFormFile upload, CancellationToken ct)
    {
        using var buffer = new MemoryStream();
        await upload.CopyToAsync(buffer, ct);
        buffer.Position = 0;
        ZipArchive archive;
        try { archive = new ZipArchive(buffer, ZipArchiveMode.Read); }
        catch (InvalidDataException) { throw new ArgumentException($"{upload.FileName} is not a .zip update package."); }
        using (archive)
        {
            var manifestEntry = archive.GetEntry("update.json") ?? throw new ArgumentException("The package has no update.json manifest.");
            Manifest? manifest;
            try
            {
                await using var manifestStream = manifestEntry.Open();
                manifest = await JsonSerializer.DeserializeAsync<Manifest>(manifestStream, JsonSerializerOptions.Web, ct);
            }
            catch (JsonException) { throw new ArgumentException("The update.json manifest is not valid JSON."); }
            var version = manifest?.Version;
            if (string.IsNullOrWhiteSpace(version)) throw new ArgumentException("The update.json manifest names no version.");
            if (!PlainName().IsMatch(version)) throw new ArgumentException($"The version \"{version}\" is not a plain name (letters, digits, '.', '-', '_').");

            var target = Path.GetFullPath(Path.Combine(StagedRoot, version));
            var files = new List<(ZipArchiveEntry Entry, string Path)>();
            foreach (var (name, hash) in manifest!.Files ?? [])
            {
                var path = Path.GetFullPath(Path.Combine(target, name));
                if (!path.StartsWith(target + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new ArgumentException($"The file {name} lies outside the package folder.");
                var entry = archive.GetEntry(name) ?? throw new ArgumentException($"The file {name} listed in update.json is missing from the package.");
                await using (var stream = entry.Open())
                {
                    var actual = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct));
                    if (!actual.Equals(hash, StringComparison.OrdinalIgnoreCase))
                        throw new ArgumentException($"The file {name} does not match its SHA-256 in update.json.");
                }
                files.Add((entry, path));
            }

            if (Directory.Exists(target)) Directory.Delete(target, true);
            Directory.CreateDirectory(target);
            foreach (var (entry, path) in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                entry.ExtractToFile(path);
            }
            return new StagedUpdate(version, Directory.GetCreationTimeUtc(target));
        }
    }

    /// <summary>The staged updates, newest first.</summary>
    public IReadOnlyList<StagedUpdate> Staged() =>
        [.. Folders(StagedRoot).Select(folder => new StagedUpdate(folder.Name, folder.CreationTimeUtc))];

    /// <summary>The backups made before applying updates, newest first.</summary>
    public IReadOnlyList<UpdateBackup> Backups() =>
        [.. Folders(BackupRoot).Select(folder => new UpdateBackup(folder.Name, folder.CreationTimeUtc))];

    private static IEnumerable<DirectoryInfo> Folders(string root) =>
        Directory.Exists(root) ? new DirectoryInfo(root).GetDirectories().OrderByDescending(folder => folder.CreationTimeUtc) : [];

    /// <summary>
    /// Copies the application folder into a new backup and starts the helper that, once the
    /// process has exited, copies the staged files over the application folder and starts it again,
    /// restoring the backup when the new process ends within the start check. Throws when the
    /// version is not staged or the helper cannot start.
    /// </summary>
    public void Apply(string version, int processId, string processPath)
    {
        var staged = Path.Combine(StagedRoot, version ?? "");
        if (!PlainName().IsMatch(version ?? "") || !Directory.Exists(staged))
            throw new InvalidOperationException($"Version {version} is not staged.");

        var application = Path.GetFullPath(AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);
        var backup = Path.Combine(BackupRoot, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-before-{version}");
        // The updates folder is left out when it lies inside the application folder, so backups
        // do not hold earlier backups.
        var updates = Path.GetFullPath(Root) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(backup);
        foreach (var file in Directory.GetFiles(application, "*", SearchOption.AllDirectories).Where(file => !file.StartsWith(updates, StringComparison.Ordinal)))
        {
            var copy = Path.Combine(backup, Path.GetRelativePath(application, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }

        // Like TlsModel's restart, the helper must be running before the host stops.
        _ = Process.Start(WindowsUpdateHelper(processId, processPath, RelaunchArguments(processPath),
            Environment.CurrentDirectory, staged, application, backup));
    }

    /// <summary>
    /// The arguments that start this process again: the command line without its first element,
    /// the program itself, which a helper passes as the file path; under the shared dotnet host that
    /// element is the app, which the host needs back.
    /// </summary>
    public static string[] RelaunchArguments(string processPath) =>
        [.. Environment.GetCommandLineArgs().Skip(string.Equals(Path.GetFileNameWithoutExtension(processPath), "dotnet", StringComparison.OrdinalIgnoreCase) ? 0 : 1)];

    private static ProcessStartInfo WindowsUpdateHelper(int processId, string path, string[] arguments,
        string workingDirectory, string staged, string application, string backup)
    {
        // PowerShell single-quoted strings take no escapes except a doubled quote.
        static string Ps(string value) => "'" + value.Replace("'", "''") + "'";
        string start = $"Start-Process -FilePath {Ps(path)} -ArgumentList @( {string.Join(",", arguments.Select(Ps))} ) -WorkingDirectory {Ps(workingDirectory)} -WindowStyle Hidden";
        // A new process that has ended within 15 seconds failed to start: the backup is copied
        // back and the application started again.
        string script =
            $"Wait-Process -Id {processId} -ErrorAction SilentlyContinue; " +
            $"Start-Sleep -Milliseconds 500; " +
            $"Copy-Item -Path {Ps(Path.Combine(staged, "*"))} -Destination {Ps(application)} -Recurse -Force; " +
            $"$p = {start} -PassThru; " +
            $"if ($p.WaitForExit(15000)) {{ Copy-Item -Path {Ps(Path.Combine(backup, "*"))} -Destination {Ps(application)} -Recurse -Force; {start} }}";
        string encoded = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(script));
        string powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell", "v1.0", "powershell.exe");

        return new ProcessStartInfo(powershell)
        {
            UseShellExecute = false, CreateNoWindow = true,
            ArgumentList = { "-NoProfile", "-NonInteractive", "-WindowStyle", "Hidden", "-EncodedCommand", encoded }
        };
    }
}
