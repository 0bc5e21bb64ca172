/*
 * Exposes three read-only dashboard queries over HTTP GET under api/ris/dashboard. Each action
 * passes its arguments unchanged to the injected IDashboardAppService and returns that service's
 * ResultDto, so any chart calculation or filtering is done outside this class. A call reaches the
 * service only after both the class-level [Authorize] and the per-action "Ris.Dashboard" policy
 * pass.
 */
using Asp.Versioning;
using Melteria.Masterdata;
using Melteria.Ris.Dashboard;
using Melteria.Ris.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace Melteria.Ris
{
    [Authorize]
    [RemoteService(Name = "Ris")]
    [Area("ris")]
    [Route("api/ris/dashboard")]
    [ApiVersion("1.0", Deprecated = false)]
    public class DashboardController : RisController, IDashboardAppService
    {

        /// <summary>
        /// Assigned once in the constructor and used by every action; the controller holds no other
        /// state.
        /// </summary>
        private IDashboardAppService _dashboardAppService;

        public DashboardController(IDashboardAppService dashboardAppService)
        {
            _dashboardAppService = dashboardAppService;
        }
        [Authorize("Ris.Dashboard")]
        [HttpGet("GetTargetsList")]
        public async Task<ResultDto<List<TargetChartDto>>> GetTargetsListAsync(DateTime date, List<Guid> branchIds)
        {
            return await _dashboardAppService.GetTargetsListAsync(date, branchIds);
        }
        [Authorize("Ris.Dashboard")]
        [HttpGet("GetUtilizationList")]
        public async Task<ResultDto<List<UtilizationChartDto>>> GetUtilizationListAsync(DateTime date, Guid modalityGroupId)
        {
            return await _dashboardAppService.GetUtilizationListAsync(date, modalityGroupId);
        }

        /// <summary>
        /// The whole GetHeatMapList object is handed on, so adding a filter means changing that
        /// type rather than this signature.
        /// </summary>
        [Authorize("Ris.Dashboard")]
        [HttpGet("GetUtilizationHeatMapList")]
        public async Task<ResultDto<List<UtilizationHeatMapChartDto>>> GetUtilizationHeatMapListAsync(GetHeatMapList input)
        {
            return await _dashboardAppService.GetUtilizationHeatMapListAsync(input);
        }

    }
}
