/*
 * Exposes user shift operations as HTTP endpoints under api/ris/userShift. Each action passes its
 * arguments to the injected IUserShiftAppService and returns that service's ResultDto unchanged.
 * The class-level Authorize requires an authenticated caller.
 */
using System;
using System.Threading.Tasks;
using Asp.Versioning;
using Melteria.Masterdata;
using Melteria.Ris.UserShift;
using Melteria.Ris.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.AspNetCore.Mvc;

namespace Melteria.Ris
{
    [Authorize]
    [Area("ris")]
    [Route("api/ris/userShift")]
    [RemoteService(IsEnabled = true, Name = "Ris")]
    [ApiVersion("1.0", Deprecated = false)]
    public class UserShiftController : RisController, IUserShiftAppService
    {
        IUserShiftAppService _userShiftAppService;
        public UserShiftController(IUserShiftAppService UserShiftAppService)
        {
            _userShiftAppService = UserShiftAppService;
        }

        /// <summary>
        /// Adds the Ris.UserShift permission policy on top of authentication.
        /// </summary>
        [Authorize("Ris.UserShift")]
        [HttpGet("GetList")]
        public async Task<ResultDto<PagedResultDto<UserShiftDto>>> GetListAsync(UserShiftGetListDto input) => await _userShiftAppService.GetListAsync(input);

        
        /// <summary>
        /// The shift id is a simple type, so on this PUT it binds from the route or query string
        /// rather than the body.
        /// </summary>
        [Authorize("Ris.UserShift.EndShift")]
        [HttpPut("EndShift")]
        public async Task<ResultDto<UserShiftDto>> EndShiftAsync(Guid userShiftId) => await _userShiftAppService.EndShiftAsync(userShiftId);

        
        /// <summary>
        /// Requires only authentication, with no named permission policy.
        /// </summary>
        [Authorize]
        [HttpGet("GetUserBalance")]
        public async Task<ResultDto<decimal>> GetUserBalanceAsync(Guid userId, string userName) => await _userShiftAppService.GetUserBalanceAsync(userId, userName);
    }
}
