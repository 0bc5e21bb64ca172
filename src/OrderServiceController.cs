/*
 * Exposes the order service endpoints under api/ris/orderService. Each action forwards its
 * arguments unchanged to the injected IOrderServiceAppService and returns that service's
 * ResultDto. Access is layered: the class-level [Authorize] requires an authenticated user, and
 * each action adds a named policy. Reads need "Ris.OrderService", changes need
 * "Ris.OrderService.Update", and the start, end and reset procedure actions need
 * "Ris.OrderService.ManageProcedure". The class derives from UserManagementController rather than
 * RisController and has no ApiVersion attribute.
 */
using Melteria.Masterdata;
using Melteria.Ris.Enums;
using Melteria.Ris.OrderService;
using Melteria.UserManagement;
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
    [Route("api/ris/orderService")]
    public class OrderServiceController : UserManagementController,IOrderServiceAppService
    {
        /// <summary>
        /// Set once in the constructor; every action delegates through it.
        /// </summary>
        private IOrderServiceAppService OrderServiceAppService;
        public OrderServiceController(IOrderServiceAppService orderServiceAppService)
        {
            OrderServiceAppService = orderServiceAppService;
        }
        /// <summary>
        /// The :Guid constraint lets this route match only GUID-shaped segments, so literal paths
        /// such as GetList reach their own routes instead.
        /// </summary>
        [Authorize("Ris.OrderService")]
        [HttpGet("{id:Guid}")]
        public async Task<ResultDto<OrderServiceDto>> GetAsync(Guid id)
        {
            return await OrderServiceAppService.GetAsync(id);
        }
        [Authorize("Ris.OrderService")]
        [HttpGet("GetOrderCoveragePlanIds")]
        public async Task<ResultDto<List<Guid>>> GetOrderCoveragePlanIdsAsync(Guid orderId)
        {
            return await OrderServiceAppService.GetOrderCoveragePlanIdsAsync(orderId);
        }
        [Authorize("Ris.OrderService")]
        [HttpGet("GetList")]
        public async Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<OrderServiceDto>>> GetListAsync(OrderServiceGetListDto input)
        {
            return await OrderServiceAppService.GetListAsync(input);
        }
        [Authorize("Ris.OrderService.Create")]
        [HttpPost]
        public async Task<ResultDto<OrderServiceDto>> CreateAsync(CreateOrderServiceDto input)
        {
            return await OrderServiceAppService.CreateAsync(input);
        }
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("{id:Guid}")]
        public async Task<ResultDto<OrderServiceDto>> UpdateAsync(Guid id,UpdateOrderServiceDto input)
        {
            return await OrderServiceAppService.UpdateAsync(id, input);
        }
        /// <summary>
        /// The status is passed on as received; this action does no check on which transition is
        /// requested.
        /// </summary>
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("ChangeStatus")]
        public async Task<ResultDto> ChangeStatusAsync(Guid id, OrderServiceStatusEnum status)
        {
            return await OrderServiceAppService.ChangeStatusAsync(id, status);
        }
        /// <summary>
        /// Gated by the "Ris.Order.Cancle" policy name rather than one of the OrderService policies
        /// used by the other changes here.
        /// </summary>
        [Authorize("Ris.Order.Cancle")]
        [HttpPut("Cancel")]
        public async Task<ResultDto<OrderServiceDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason)
        {
            return await OrderServiceAppService.CancelAsync(id, reason);
        }
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("AssignPerformingPhysician")]
        public async Task<ResultDto> AssignPerformingPhysicianAsync(AssignPerformingPhysicianDto assignPerformingPhysicianDto)
        {
            return await OrderServiceAppService.AssignPerformingPhysicianAsync(assignPerformingPhysicianDto);
        }
        /// <summary>
        /// The stat flag is the only priority input, and it goes to the service together with the
        /// id, both unchanged.
        /// </summary>
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("ChangePriority")]
        public async Task<ResultDto> ChangePriorityAsync(Guid id, bool stat)
        {
            return await OrderServiceAppService.ChangePriorityAsync(id, stat);
        }
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("Authorize")]
        public async Task<ResultDto> AuthorizeAsync(Guid id)
        {
            return await OrderServiceAppService.AuthorizeAsync(id);
        }
        /// <summary>
        /// The string concatenation produces the template GetServiceComment{id:Guid} with no slash.
        /// The GUID therefore follows the literal text directly within one path segment.
        /// </summary>
        [Authorize("Ris.OrderService")]
        [HttpGet("GetServiceComment"+"{id:Guid}")]
        public async Task<ResultDto<string>> GetOrderServiceCommentAsync(Guid id)
        {
            return await OrderServiceAppService.GetOrderServiceCommentAsync(id);
        }
        /// <summary>
        /// The new comment text arrives as a plain string parameter and is forwarded unchanged,
        /// null or empty included.
        /// </summary>
        [Authorize("Ris.OrderService.Update")]
        [HttpPut("UpdateOrderServiceComment")]
        public async Task<ResultDto<bool>> UpdateOrderServiceCommentAsync(Guid id, string newComment)
        {
            return await OrderServiceAppService.UpdateOrderServiceCommentAsync(id, newComment);
        }
        /// <summary>
        /// Start, end and reset share the ManageProcedure policy and each takes only the id, so the
        /// order of these calls is not enforced by this controller.
        /// </summary>
        [Authorize("Ris.OrderService.ManageProcedure")]
        [HttpPut("UpdateOrderServiceStartProcedure")]
        public async Task<ResultDto<bool>> UpdateOrderServiceStartProcedureAsync(Guid id)
        {
            return await OrderServiceAppService.UpdateOrderServiceStartProcedureAsync(id);
        }
        [Authorize("Ris.OrderService.ManageProcedure")]
        [HttpPut("UpdateOrderServiceEndProcedure")]
        public async Task<ResultDto<bool>> UpdateOrderServiceEndProcedureAsync(Guid id)
        {
            return await OrderServiceAppService.UpdateOrderServiceEndProcedureAsync(id);
        }
        [Authorize("Ris.OrderService.ManageProcedure")]
        [HttpPut("UpdateOrderServiceResetProcedure")]
        public async Task<ResultDto<bool>> UpdateOrderServiceResetProcedureAsync(Guid id)
        {
            return await OrderServiceAppService.UpdateOrderServiceResetProcedureAsync(id);
        }
    }
}
