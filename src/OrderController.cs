/*
 * Maps the order REST endpoints under api/ris/order onto two services. Reads, creation, updates,
 * cancellation, money collection and export go to the constructor-injected IOrderAppService. The
 * three pricing calculations resolve IOrderCalculationsAppService through LazyServiceProvider when
 * they are called. Because the class implements both interfaces, the compiler requires a matching
 * member here for each interface member, so any change to either interface must be mirrored in
 * this class. No action adds logic of its own; each returns the service's result or task as is.
 */
using Asp.Versioning;
using FluentResults;
using Melteria.Masterdata;
using Melteria.Ris.Args.Order;
using Melteria.Ris.Order;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Content;
using Volo.Abp.DependencyInjection;

namespace Melteria.Ris
{
    [Authorize]
    [RemoteService(Name = "Ris")]
    [Area("ris")]
    [Route("api/ris/order")]
    [ApiVersion("1.0", Deprecated = false)]
    public class OrderController : RisController,IOrderAppService,IOrderCalculationsAppService,ITransientDependency
    {
        /// <summary>
        /// Held for the life of the controller and shared by every action except the calculation
        /// actions.
        /// </summary>
        private IOrderAppService OrderAppService;
        public OrderController(IOrderAppService orderAppService)
        {
            OrderAppService = orderAppService;
        }
        /// <summary>
        /// The :Guid constraint makes the segment match only GUID text, so any other value finds no
        /// route and never reaches the service.
        /// </summary>
        [Authorize("Ris.Order")]
        [HttpGet("OrderCodeByReservationId/{reservationId:Guid}")]
        public Task<string> GetOrderCodeByReservationIdAsync(Guid reservationId)
        {
            return OrderAppService.GetOrderCodeByReservationIdAsync(reservationId);
        }
        [Authorize("Ris.Order")]
        [HttpGet("{id:Guid}")]
        public async Task<ResultDto<OrderDto>> GetAsync(Guid id)
        {
            return await OrderAppService.GetAsync(id);
        }
        [Authorize("Ris.Order")]
        [HttpGet("GetList")]
        public async Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<OrderDto>>> GetListAsync(OrderGetListDto input)
        {
            return await OrderAppService.GetListAsync(input);
        }
        [Authorize("Ris.Order")]
        [HttpGet("GetListWithDetails")]
        public async Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<OrderServiceDirDto>>> GetListWithDetailsAsync(OrderGetListDto input)
        {
            return await OrderAppService.GetListWithDetailsAsync(input);
        }
        [Authorize("Ris.Order")]
        [HttpGet("GetOrderInvoiceList")]
        public async Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<OrderInvoiceDto>>> GetOrderInvoiceListAsync(OrderGetListDto input)
        {
            return await OrderAppService.GetOrderInvoiceListAsync(input);
        }
        /// <summary>
        /// Creation needs the narrower "Ris.Order.Create" policy, where reads need "Ris.Order";
        /// both are checked on top of the class-level [Authorize].
        /// </summary>
        [Authorize("Ris.Order.Create")]
        [HttpPost]
        public async Task<ResultDto<OrderDto>> CreateAsync(CreateUpdateOrderDto input)
        {
            return await OrderAppService.CreateAsync(input); 
        }
        [Authorize("Ris.Order")]
        [HttpGet("GetAddOrderServiceDto")]
        public async Task<ResultDto<AddOrderServiceDto>> GetAddOrderServiceDtoAsync(Guid id)
        {
            return await OrderAppService.GetAddOrderServiceDtoAsync(id);
        }
        [Authorize("Ris.Order.Delete")]
        [HttpDelete("{id:Guid}")]
        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            return await OrderAppService.DeleteAsync(id);
        }
        //---------CALCULATIONS-------
        [HttpPost("CalculateLineItem")]
        public Task<LineItemCalculationResult> CalculateLineItem(LineItemCalculationRequest request)
        {
            // Resolving the service here keeps IOrderCalculationsAppService out of the
            // constructor; the required lookup throws if no implementation is registered.
            return LazyServiceProvider.LazyGetRequiredService<IOrderCalculationsAppService>().CalculateLineItem(request);
        }
        [HttpGet("GetServicePrice")]
        public Task<Result<(decimal price, decimal paidByProvider, decimal discount, bool IsPercentageDiscount)>> GetServicePrice(Guid serviceId, Guid coveragePlanId)
        {
            return LazyServiceProvider.LazyGetRequiredService<IOrderCalculationsAppService>().GetServicePrice(serviceId, coveragePlanId);
        }
        [HttpPost("CalculateOrder")]
        public Task<OrderCalculationResult> CalculateOrder(LineItemCalculationRequest[] services, decimal extraDiscount, bool IsPercentageDiscount)
        {
            return LazyServiceProvider.LazyGetRequiredService<IOrderCalculationsAppService>().CalculateOrder(services, extraDiscount,IsPercentageDiscount);
        }
        /// <summary>
        /// Takes both the order id and a CancellationReasonDto from the Shared namespace, and is
        /// gated by the update policy rather than by a separate cancel policy.
        /// </summary>
        [Authorize("Ris.Order.Update")]
        [HttpPut("Cancel")]
        public async Task<ResultDto<OrderDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason)
        {
            return await OrderAppService.CancelAsync(id,reason);
        }
        [Authorize("Ris.Order.Update")]
        [HttpPut("UpdateOrderVisitInfo")]
        public Task<ResultDto<OrderDto>> UpdateOrderVisitInfoAsync(Guid id, UpdateOrderVisitInfoDto input)
        {
            return OrderAppService.UpdateOrderVisitInfoAsync(id, input);
        }
        [Authorize("Ris.Order.Update")]
        [HttpPut("UpdateOrderAttachments")]
        public Task<ResultDto<OrderDto>> UpdateOrderAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles)
        {
            return OrderAppService.UpdateOrderAttachmentsAsync(id, attachedFiles);
        }
        [Authorize("Ris.Order.Update")]
        [HttpPut("UpdateOrderMedicalAttachments")]
        public Task<ResultDto<OrderDto>> UpdateOrderMedicalAttachmentsAsync(Guid id, ICollection<OrderValueObjectDto> attachedFiles)
        {
            return OrderAppService.UpdateOrderMedicalAttachmentsAsync(id, attachedFiles);
        }
        [Authorize("Ris.Order.Update")]
        [HttpPut("UpdateOrderExtraInputs")]
        public Task<ResultDto<OrderDto>> UpdateOrderExtraInputsAsync(Guid id, ICollection<OrderProviderExtraInputDto> extraInputs)
        {
            return OrderAppService.UpdateOrderExtraInputsAsync(id, extraInputs);
        }

        /// <summary>
        /// Returns IRemoteStreamContent, which ABP writes to the response as a file stream instead
        /// of JSON. It takes the same OrderGetListDto filter as the list queries.
        /// </summary>
        [Authorize("Ris.Order")]
        [HttpGet("ExportServiceDir")]
        public Task<IRemoteStreamContent> ExportServiceDirAsync(OrderGetListDto input)
        {
            return OrderAppService.ExportServiceDirAsync(input);
        }

        [Authorize("Ris.Order.Update")]
        [HttpPut("CollectMoney")]
        public Task<ResultDto<OrderDto>> CollectMoneyAsync(CollectOrderMoneyDto input)
        {
            return OrderAppService.CollectMoneyAsync(input);
        }

        /// <summary>
        /// Shares the "CollectMoney" route with CollectMoneyAsync, and routing tells the two apart
        /// by HTTP verb: GET returns an OrderMoneyDto for orderId, and PUT passes on a
        /// CollectOrderMoneyDto. This read still requires the update policy.
        /// </summary>
        [Authorize("Ris.Order.Update")]
        [HttpGet("CollectMoney")]
        public Task<ResultDto<OrderMoneyDto>> GetOrderMoneyAsync(Guid orderId)
        {
            return OrderAppService.GetOrderMoneyAsync(orderId);
        }

        [Authorize("Ris.Order.Update")]
        [HttpPut("AddOrderServices")]
        public Task<ResultDto<OrderDto>> AddOrderServicesAsync(Guid id, AddOrderServiceDto input)
        {
            return OrderAppService.AddOrderServicesAsync(id, input);
        }

        /// <summary>
        /// Takes the same filter type and returns the same paged OrderServiceDirDto shape as
        /// GetListWithDetailsAsync, but calls a separate service query.
        /// </summary>
        [Authorize("Ris.Order")]
        [HttpGet("TechnicianOrdersFilteredDetailsQuery")]
        public Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<OrderServiceDirDto>>> TechnicianOrdersFilteredDetailsQuery(OrderGetListDto input)
        {
            return OrderAppService.TechnicianOrdersFilteredDetailsQuery(input);
        }

        [Authorize("Ris.Order")]
        [HttpGet("GetServicesIds")]
        public Task<List<Guid>> GetServicesIdsAsync(Guid OrderId)
        {
            return OrderAppService.GetServicesIdsAsync(OrderId);
        }
    }
}
