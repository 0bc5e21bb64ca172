/*
 * Status sets for ordered services and reservations; reservation statuses are also compared by
 * declared order.
 */
namespace Melteria.Ris.Enums;

public enum OrderServiceStatusEnum { Ordered, Started, Performed, Cancelled }

public enum ReservationStatusEnum { Reserved, Confirmed, Arrived, Cancelled }
