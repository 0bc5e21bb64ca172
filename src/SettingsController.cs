/*
 * Exposes a single POST endpoint under api/ris/settings that hands the posted
 * RisUserPreferencesDto to the injected ISettingsAppService and returns its task.
 */
using Melteria.Ris.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace Melteria.Ris
{
    [Authorize]
    [RemoteService(Name = "Ris")]
    [Area("ris")]
    [Route("api/ris/settings")]
    public class SettingsController : RisController, ISettingsAppService
    {
        private readonly ISettingsAppService _settingsAppService;

        public SettingsController(ISettingsAppService settingsAppService)
        {
            _settingsAppService = settingsAppService;
        }

        /// <summary>
        /// Has no method-level policy, so any authenticated user who passes the class-level
        /// [Authorize] can call it.
        /// </summary>
        [HttpPost("SetRisUserPreferences")]
        public Task SetRisUserPreferencesAsync(RisUserPreferencesDto input)
        {
            return _settingsAppService.SetRisUserPreferencesAsync(input);
        }
    }
}
