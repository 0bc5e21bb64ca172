/*
 * Exposes reservation endpoints under api/ris/reservation. Each action forwards to the injected
 * IReservationAppService and returns its result, and this class does no validation of its own.
 * Reads require "Ris.Reservation", while create, update, delete and cancel each need their own
 * policy on top of the class-level [Authorize]. Because the class implements
 * IReservationAppService, the compiler demands a matching action for each interface member.
 */
using Melteria.Masterdata;
using Melteria.Ris.Enums;
using Melteria.Ris.Reservation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Content;

namespace Melteria.Ris
{
    [Authorize]
    [RemoteService(Name = "Ris")]
    [Area("ris")]
    [Route("api/ris/reservation")]
    public class ReservationController : RisController, IReservationAppService
    {
        /// <summary>
        /// Assigned once in the constructor and shared by all actions.
        /// </summary>
        private IReservationAppService ReservationAppService;
        public ReservationController(IReservationAppService reservationAppService)
        {
            ReservationAppService = reservationAppService;
        }
        /// <summary>
        /// Returns a list of ReservationDto for a single CreateUpdateReservationDto, so the
        /// response is a collection even for one input.
        /// </summary>
        [Authorize("Ris.Reservation.Create")]
        [HttpPost]
        public async Task<ResultDto<List<ReservationDto>>> CreateAsync(CreateUpdateReservationDto input)
        {
            return await ReservationAppService.CreateAsync(input);
        }
        [Authorize("Ris.Reservation.Delete")]
        [HttpDelete("{id:Guid}")]
        public async Task<ResultDto> DeleteAsync(Guid id)
        {
            return await ReservationAppService.DeleteAsync(id);
        }
        [Authorize("Ris.Reservation")]
        [HttpGet("{id:Guid}")]
        public async Task<ResultDto<ReservationDto>> GetAsync(Guid id)
        {
            return await ReservationAppService.GetAsync(id);
        }
        /// <summary>
        /// Gated by the "Ris.Reservation.Cancle" policy rather than the Update policy that
        /// reschedule and status changes use.
        /// </summary>
        [Authorize("Ris.Reservation.Cancle")]
        [HttpPut("Cancel")]
        public async Task<ResultDto<ReservationDto>> CancelAsync(Guid id, Shared.CancellationReasonDto reason)
        {
            return await ReservationAppService.CancelAsync(id, reason);
        }
        [Authorize("Ris.Reservation")]
        [HttpGet("GetPatientReservedServicesIds")]
        public async Task<ResultDto<Dictionary<Guid,List<Guid>>>> GetPatientReservedServicesIdsAsync(Guid patientId)
        {
            return await ReservationAppService.GetPatientReservedServicesIdsAsync(patientId);
        }
        /// <summary>
        /// This action and the next take the same two ids and return the same dictionary of Guid to
        /// Guid lists; they differ only in which service query they call.
        /// </summary>
        [Authorize("Ris.Reservation")]
        [HttpGet("GetPatientReservedServicesInSameBranchIds")]
        public Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsAsync(Guid patientId, Guid reservationId)
        {
            return ReservationAppService.GetPatientReservedServicesInSameBranchIdsAsync(patientId, reservationId);
        }
        [Authorize("Ris.Reservation")]
        [HttpGet("GetPatientReservedServicesInSameBranchIdsForConfirmation")]
        public Task<ResultDto<Dictionary<Guid, List<Guid>>>> GetPatientReservedServicesInSameBranchIdsForConfirmationAsync(Guid patientId, Guid reservationId)
        {
            return ReservationAppService.GetPatientReservedServicesInSameBranchIdsForConfirmationAsync(patientId, reservationId);
        }
        [Authorize("Ris.Reservation")]
        [HttpGet("GetList")]
        public async Task<ResultDto<Volo.Abp.Application.Dtos.PagedResultDto<ReservationDto>>> GetListAsync(ReservationGetListDto input)
        {
            return await ReservationAppService.GetListAsync(input);
        }
        /// <summary>
        /// Reuses CreateUpdateReservationDto from creation but returns a bare ResultDto without the
        /// updated reservation.
        /// </summary>
        [Authorize("Ris.Reservation.Update")]
        [HttpPut("{id:Guid}")]
        public async Task<ResultDto> UpdateAsync(Guid id,CreateUpdateReservationDto input)
        {
            return await ReservationAppService.UpdateAsync(id, input);
        }
        /// <summary>
        /// newDate is forwarded as received, with no time-zone conversion here.
        /// </summary>
        [Authorize("Ris.Reservation.Update")]
        [HttpPut("Reschedule")]
        public async Task<ResultDto<ReservationDto>> RescheduleAsync(Guid id, DateTime newDate)
        {
            return await ReservationAppService.RescheduleAsync(id, newDate);
        }
        [Authorize("Ris.Reservation.Update")]
        [HttpPut("ChangeStatus")]
        public async Task<ResultDto<ReservationDto>> ChangeStatusAsync(Guid id, ReservationStatusEnum status)
        {
            return await ReservationAppService.ChangeStatusAsync(id, status);
        }
        /// <summary>
        /// The ids string is passed on unparsed, next to a separate serviceIds collection; this
        /// action does no splitting or checking of it.
        /// </summary>
        [Authorize("Ris.Reservation.Update")]
        [HttpPut("ChangeManyStatus")]
        public async Task<ResultDto> ChangeManyStatusAsync(string ids, IReadOnlyCollection<Guid> serviceIds, ReservationStatusEnum status)
        {
            return await ReservationAppService.ChangeManyStatusAsync(ids, serviceIds, status);
        }
    }
}
