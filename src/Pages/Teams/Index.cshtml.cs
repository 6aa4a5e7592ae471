/*
 * Serves the teams page: it lists teams and contacts, adds and edits teams, bulk-deletes selected
 * teams and records contacts as team members through relationship rows. Every post handler writes
 * through the injected context and then redirects, so the lists are only filled by the GET handler
 * through LoadAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Pages.Teams;

public class IndexModel(CmdbDbContext db) : PageModel
{
    public IReadOnlyList<Team> Teams { get; private set; } = [];
    public IReadOnlyList<Contact> Contacts { get; private set; } = [];
    /// <summary>
    /// Shared by the add and update handlers, which both trim the name and pass the other fields
    /// through Clean.
    /// </summary>
    [BindProperty] public TeamInput Input { get; set; } = new();
    [BindProperty] public List<int> SelectedIds { get; set; } = [];
    [BindProperty] public string? ManageAction { get; set; }
    [BindProperty] public int TeamId { get; set; }
    [BindProperty] public List<int> ContactIds { get; set; } = [];

    public async Task OnGetAsync() => await LoadAsync();

    public async Task<IActionResult> OnPostAddAsync()
    {
        // A blank or whitespace-only name adds nothing, and the page still redirects.
        if (!string.IsNullOrWhiteSpace(Input.Name))
        {
            db.Teams.Add(new Team
            {
                Name = Input.Name.Trim(),
                Function = Clean(Input.Function),
                Email = Clean(Input.Email),
                Notes = Clean(Input.Notes)
            });
            await db.SaveChangesAsync();
        }
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostUpdateAsync(int id)
    {
        var team = await db.Teams.FindAsync(id);
        // An unknown id or a blank name leaves the team unchanged.
        if (team is null || string.IsNullOrWhiteSpace(Input.Name)) return RedirectToPage();
        team.Name = Input.Name.Trim();
        team.Function = Clean(Input.Function);
        team.Email = Clean(Input.Email);
        team.Notes = Clean(Input.Notes);
        await db.SaveChangesAsync();
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostManageAsync()
    {
        // Only the "delete" action does anything; any other value just redirects.
        if (ManageAction == "delete" && SelectedIds.Count > 0)
        {
            var teams = await db.Teams.Where(team => SelectedIds.Contains(team.Id)).ToListAsync();
            var links = await db.AssetTeams.Where(link => SelectedIds.Contains(link.TeamId)).ToListAsync();
            var contacts = await db.Contacts.Where(contact => contact.TeamId != null && SelectedIds.Contains(contact.TeamId.Value)).ToListAsync();
            var relationships = await db.ConfigurationRelationships.Where(item =>
                (item.SourceKind == EntityKind.Team && SelectedIds.Contains(item.SourceId))
                || (item.TargetKind == EntityKind.Team && SelectedIds.Contains(item.TargetId))).ToListAsync();
            // Contacts are kept but detached. Their links and relationships where the team is
            // source or target are removed along with the teams, all in one save.
            foreach (var contact in contacts) contact.TeamId = null;
            db.AssetTeams.RemoveRange(links);
            db.ConfigurationRelationships.RemoveRange(relationships);
            db.Teams.RemoveRange(teams);
            await db.SaveChangesAsync();
        }
        return RedirectToPage();
    }

    public async Task<IActionResult> OnPostAddMembersAsync()
    {
        // Membership is stored as Team-to-Contact HasMember relationships, not on the contact's
        // TeamId.
        if (TeamId <= 0 || ContactIds.Count == 0) return RedirectToPage();
        var existing = await db.ConfigurationRelationships
            .Where(x => x.SourceKind == EntityKind.Team
                && x.SourceId == TeamId
                && x.TargetKind == EntityKind.Contact
                && x.Kind == RelationshipKind.HasMember)
            .Select(x => x.TargetId)
            .ToListAsync();
        // Skips non-positive ids, contacts already linked and repeats. For example, ContactIds [3,
        // 3, 5, 0] with existing [5] adds one row, for contact 3.
        db.ConfigurationRelationships.AddRange(ContactIds
            .Where(id => id > 0 && !existing.Contains(id))
            .Distinct()
            .Select(id => new ConfigurationRelationship
            {
                SourceKind = EntityKind.Team,
                SourceId = TeamId,
                TargetKind = EntityKind.Contact,
                TargetId = id,
                Kind = RelationshipKind.HasMember,
                Label = "Team member"
            }));
        await db.SaveChangesAsync();
        return RedirectToPage();
    }

    private async Task LoadAsync()
    {
        Teams = await db.Teams.OrderBy(team => team.Name).ToListAsync();
        Contacts = await db.Contacts.OrderBy(contact => contact.Name).ToListAsync();
    }
    /// <summary>
    /// "  ops " becomes "ops", and null, empty or whitespace-only input becomes null.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

public sealed class TeamInput
{
    public string? Name { get; set; }
    public string? Function { get; set; }
    public string? Email { get; set; }
    public string? Notes { get; set; }
}
