/*
 * Saves the caller's branch and modality-group choice as one row keyed by user id, and creates
 * that row on first save.
 */
using System.ComponentModel.DataAnnotations;

namespace Melteria.Ris.Settings;

public interface ISettingsAppService
{
    Task SetRisUserPreferencesAsync(RisUserPreferencesDto input);
}

public record RisUserPreferencesDto(Guid? BranchId, Guid? ModalityGroupId);

public class RisUserPreferences
{
    [Key]
    public Guid UserId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? ModalityGroupId { get; set; }
}

public class SettingsAppService(RisDbContext db, CurrentUser currentUser) : ISettingsAppService, ITransientDependency
{
    public async Task SetRisUserPreferencesAsync(RisUserPreferencesDto input)
    {
        var preferences = await db.UserPreferences.FindAsync(currentUser.Id);
        if (preferences == null) db.UserPreferences.Add(preferences = new RisUserPreferences { UserId = currentUser.Id });
        // Adapt copies every matching property, so a null in the input clears the stored value
        // instead of keeping it.
        input.Adapt(preferences);
        await db.SaveChangesAsync();
    }
}
