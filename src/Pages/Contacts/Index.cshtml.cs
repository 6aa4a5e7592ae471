/*
 * Lists every contact with its team and handles four form posts on the same page: add, update,
 * bulk delete and adding team memberships. A GET fills Contacts and Teams through LoadAsync, each
 * sorted by name. Each POST handler reads only its own bound properties, saves any changes and
 * redirects back to the page, so the fresh list always comes from a new GET. Input that fails a
 * handler's check causes a redirect with no change.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;
namespace DravoZa.Pages.Contacts;
/// <summary>
/// The context is the only dependency. Every collection starts empty, so the page never sees null
/// before LoadAsync runs.
/// </summary>
public class IndexModel:PageModel{private readonly CmdbDbContext _db;public IndexModel(CmdbDbContext db){_db=db;Contacts=Array.Empty<Contact>();Teams=Array.Empty<Team>();Input=new ContactInput();SelectedIds=new List<int>();MembershipTeamIds=new List<int>();}
public IReadOnlyList<Contact> Contacts{get;private set;} = Array.Empty<Contact>();
public IReadOnlyList<Team> Teams{get;private set;} = Array.Empty<Team>();
/// <summary>
/// Shared by the add and update handlers; only the handler that is posted reads it.
/// </summary>
[BindProperty] public ContactInput Input{get;set;} = new();
[BindProperty] public List<int> SelectedIds { get; set; } = new();
/// <summary>
/// Only the exact, case-sensitive value "delete" triggers any work. Any other value just redirects.
/// </summary>
[BindProperty] public string? ManageAction { get; set; }
[BindProperty] public int MembershipContactId { get; set; }
[BindProperty] public List<int> MembershipTeamIds { get; set; } = new();
public async Task OnGetAsync()=>await LoadAsync();
public async Task<IActionResult> OnPostAddAsync(){if(string.IsNullOrWhiteSpace(Input.Name))return RedirectToPage();_db.Contacts.Add(new Contact{Name=Input.Name.Trim(),Email=Clean(Input.Email),Phone=Clean(Input.Phone),Title=Clean(Input.Title),TeamId=Input.TeamId,Notes=Clean(Input.Notes)});await _db.SaveChangesAsync();return RedirectToPage();}
/// <summary>
/// FindAsync returns a tracked entity, so the assignments below are written by SaveChangesAsync. An
/// unknown id or a blank name leaves the row unchanged.
/// </summary>
public async Task<IActionResult> OnPostUpdateAsync(int id){var item=await _db.Contacts.FindAsync(id);if(item==null||string.IsNullOrWhiteSpace(Input.Name))return RedirectToPage();item.Name=Input.Name.Trim();
// Every field is overwritten, so leaving a form field empty clears the stored value to null.
item.Title=Clean(Input.Title);item.Email=Clean(Input.Email);item.Phone=Clean(Input.Phone);item.TeamId=Input.TeamId;item.Notes=Clean(Input.Notes);await _db.SaveChangesAsync();return RedirectToPage();
}
public async Task<IActionResult> OnPostManageAsync()
{
    if (ManageAction == "delete" && SelectedIds.Count > 0)
    {
        var contacts = await _db.Contacts.Where(contact => SelectedIds.Contains(contact.Id)).ToListAsync();
        // The asset links and relationship rows are removed in the same save as the contacts, so
        // no row is left pointing at a deleted contact id.
        var links = await _db.AssetContacts.Where(link => SelectedIds.Contains(link.ContactId)).ToListAsync();
        // && binds tighter than ||, so a row matches when its contact side, either source or
        // target, is one of the selected ids.
        var configurationLinks = await _db.ConfigurationRelationships.Where(item =>
            item.SourceKind == EntityKind.Contact && SelectedIds.Contains(item.SourceId) ||
            item.TargetKind == EntityKind.Contact && SelectedIds.Contains(item.TargetId)).ToListAsync();
        _db.AssetContacts.RemoveRange(links);
        _db.ConfigurationRelationships.RemoveRange(configurationLinks);
        _db.Contacts.RemoveRange(contacts);
        await _db.SaveChangesAsync();
    }
    return RedirectToPage();
}
public async Task<IActionResult> OnPostAddTeamsAsync()
{
    if (MembershipContactId <= 0 || MembershipTeamIds.Count == 0) return RedirectToPage();
    // Collects the ids of teams that already list this contact as a HasMember target.
    var existing = await _db.ConfigurationRelationships.Where(x => x.SourceKind == EntityKind.Team &&
        x.TargetKind == EntityKind.Contact && x.TargetId == MembershipContactId && x.Kind == RelationshipKind.HasMember)
        .Select(x => x.SourceId).ToListAsync();
    // Drops non-positive ids, existing links and duplicates. For example, [3, 3, 5, 0] with
    // existing [5] adds only team 3. Team ids are not checked against the Teams table.
    _db.ConfigurationRelationships.AddRange(MembershipTeamIds.Where(id => id > 0 && !existing.Contains(id)).Distinct()
        .Select(id => new ConfigurationRelationship
        {
            SourceKind = EntityKind.Team,
            SourceId = id,
            TargetKind = EntityKind.Contact,
            TargetId = MembershipContactId,
            Kind = RelationshipKind.HasMember,
            Label = "Team member"
        }));
    await _db.SaveChangesAsync();
    return RedirectToPage();
}
private async Task LoadAsync()
{
    // Include loads each contact's Team in the same query, so the page can show team names.
    Contacts = await _db.Contacts.Include(contact => contact.Team).OrderBy(contact => contact.Name).ToListAsync();
    Teams = await _db.Teams.OrderBy(team => team.Name).ToListAsync();
}
/// <summary>
/// Returns null for null, empty or whitespace-only input; otherwise returns the value trimmed.
/// </summary>
private static string? Clean(string? v)=>string.IsNullOrWhiteSpace(v)?null:v.Trim();}
public sealed class ContactInput{public string? Name{get;set;}public string? Email{get;set;}public string? Phone{get;set;}public string? Title{get;set;}public int? TeamId{get;set;}public string? Notes{get;set;}}
