/*
 * Header and line records of a reservation, with no logic. DISC_TYPE is a char, which
 * cSQLHelper.Command turns into a one-character string when it is a parameter value.
 * Reservation_Date stays DateTime.MinValue until set, and that method sends it as NULL.
 */
using System;

namespace Entity.Reservations
{
    public class cReservationsHD
    {
        public int Reservation_No { get; set; }
        public DateTime Reservation_Date { get; set; }
        public decimal Reservation_Total { get; set; }
        public char DISC_TYPE { get; set; }
        public decimal Reservation_Discount { get; set; }
        public decimal VATLIN { get; set; }
        public decimal Cash_Amount { get; set; }
        public decimal Card_Amount { get; set; }
    }

    public class ReservationsDT
    {
        public int LNNO { get; set; }
        public string ItemCode { get; set; } = "";
        public string ItemDesc { get; set; } = "";
        public decimal ItemQty { get; set; }
        public decimal ItemPrice { get; set; }
        public decimal VAT { get; set; }
    }
}
