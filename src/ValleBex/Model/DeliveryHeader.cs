/*
 * Plain data holder for a delivery's ID, actual weight and volume, planning status and customer
 * remark.
 */
namespace ValleBex.Model
{
    public class DeliveryHeader
    {
        public string ID { get; set; }
        public double Weight_Actual { get; set; }
        public double Volumen_Actual { get; set; }
        public int Planning_Status { get; set; }
        public string DestRemark_customer { get; set; }
    }
}
