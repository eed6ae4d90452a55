/*
 * Small lookup records for books, returned quantities, identification schemes, cars and drivers,
 * with no logic of their own. DAL.BuyerIdentification.List, DAL.Cars.ListCars and
 * DAL.Drivers.ListDrivers fill three of them from their tables.
 */
namespace Entity
{
    /// <summary>Result of DAL.TransactionsHD.getMaxTrans.</summary>
    public class MaxMin
    {
        public int Max { get; set; }
        public int MOVMNT { get; set; }
        public int MCNO { get; set; }
    }

    public class Books
    {
        public int Operation_ID { get; set; }
        public int Book_ID { get; set; }
        public int Company_NO { get; set; }
    }

    public class TransactionsReturns
    {
        public int Item_ID { get; set; }
        /// <summary>
        /// Qty and QtyCnt are decimals, so fractional quantities survive; both are 0 on a new
        /// object.
        /// </summary>
        public decimal Qty { get; set; }
        public decimal QtyCnt { get; set; }
    }

    public class BuyerIdentification
    {
        // Bound as ValueMember "CODE": WinForms matches the member name case-insensitively.
        public string code { get; set; } = "";
        public string DescAr { get; set; } = "";
    }

    public class Cars
    {
        /// <summary>
        /// ListCars sets all four properties straight from CarsTable and trims none of them.
        /// </summary>
        public int CarID { get; set; }
        public string CarNumber { get; set; } = "";
        public string CarType { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    public class Drivers
    {
        public int DriverID { get; set; }
        public string DriverName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Notes { get; set; } = "";
    }
}
