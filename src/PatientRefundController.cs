/*
 * Exposes patient refund endpoints under api/ris/patientRefund and forwards each call unchanged to
 * the injected IPatientRefundAppService, returning the service task directly.
 */
using AbpEx.GeneralLedger;
using Asp.Versioning;
using Melteria.Ris.PatientRefund;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.DependencyInjection;

namespace Melteria.Ris
{
    [Authorize]
    [RemoteService(Name = "Ris")]
    [Area("ris")]
    [Route("api/ris/patientRefund")]
    [ApiVersion("1.0", Deprecated = false)]
    public class PatientRefundController : RisController, IPatientRefundAppService
    {
        private IPatientRefundAppService _patientRefundAppService;

        public PatientRefundController(IPatientRefundAppService patientRefundAppService)
        {
            _patientRefundAppService = patientRefundAppService;
        }

        /// <summary>
        /// Has no method-level policy, so only the class-level [Authorize] applies, unlike the list
        /// and refund actions.
        /// </summary>
        [HttpPost("CreateRefund")]
        public Task<ResultDto<PatientRefundReasonDto>> CreateRefundAsync(PatientRefundReasonDto input)
        {
            return _patientRefundAppService.CreateRefundAsync(input);
        }
        [Authorize("Ris.PatientRefund")]
        [HttpGet("GetList")]
        public Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<PatientRefundDto>>> GetListAsync(PatientRefundGetListDto input)
        {
            return _patientRefundAppService.GetListAsync(input);
        }
        /// <summary>
        /// All five arguments are bound from form fields rather than from the query string or a
        /// JSON body, so clients must post them as form data. The decimal amount gets no range
        /// check here.
        /// </summary>
        [Authorize("Ris.PatientRefund")]
        [HttpPost("Refund")]
        public Task<ResultDto> RefundAsync([FromForm] Guid accountId, [FromForm] decimal amount, [FromForm] Guid reasonId, [FromForm] string reason, [FromForm] string comment)
        {
            return _patientRefundAppService.RefundAsync(accountId, amount, reasonId, reason, comment);
        }
    }
}
