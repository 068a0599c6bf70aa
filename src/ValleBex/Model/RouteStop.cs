/*
 * Holds one route stop's data as read from the server, plus values computed for display. Most
 * derived properties combine stored fields into texts, flags or colors, and weights and volumes
 * are formatted with the da-DK culture. Open or closed state comes from the shared status list in
 * DeliveryStatusHelper, which must be loaded first. Status changes are written onto the sibling
 * stops that RouteHelper returns.
 */
using ValleBex.Helper;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using static ValleBex.Model.RouteStop;

namespace ValleBex.Model
{
    public class RouteStop
    {
        public RouteStop()
        {
        }

        //direkte mapping fra databasen
        public string RouteStopGroupBy { get; set; }
        public DateTime Date { get; set; }
        public string DeliveryID { get; set; }     
        public int CustomerID { get; set; }
        public int Colli { get; set; }
        public string StopNrTekst { get; set; }
        public string pakke_indhold { get; set; }
        public List<string> pakker_indhold { get; set; }
        public string pakke_ID { get; set; }

        public string DestName { get; set; }
        public string FirstName { get; set; }
        public string DestAttention { get; set; }
        public string DestAdr { get; set; }
        public string DestAdr2 { get; set; }
        public string DestZip { get; set; }
        public string DestCity { get; set; }
        public string DestContact { get; set; }
        public string DestTelephone_Mob { get; set; }
        public string DestTelephone { get; set; }
        public string DestMail { get; set; }
        public string DelTime { get; set; }
        public int TVArrivalTime { get; set; }
        public DateTime Time_first { get; set; }
        public DateTime Time_last { get; set; }
        public string DeliveryText { get; set; }
        public string DestRemark { get; set; }
        public int DeliveryStatusID { get; set; }
        public string DeliveryStatus { get; set; }
        public string Chauffør { get; set; }
        public string ChaufførTlf { get; set; }
        public string Leverandør { get; set; }
        public string CustomerOrderRef { get; set; }
        public int StopNr { get; set; }
        public string Leveringstype { get; set; }
        public string RouteRef { get; set; }
        public bool Actual { get; set; }
        public int ActualRouteId { get; set; }
        public bool NewDriverComment { get; set; }
        public double PrePayment { get; set; }
        public string Planning_Status { get; set; }

        //Leveringskode / serviceKode
        public string ServiceCode { get; set; }
        public int DeliveryType { get; set; }
        public string SMSTekst { get; set; }
        public DateTime AdviseringSendt { get; set; }

        public int HouseNumber { get; set; }
        public string RoadName { get; set; }
        public string Afsender { get; set; }

        public int AntalBillederKrævet { get; set; }
        string _instruks;
        /// <summary>
        /// The getter has a side effect: whenever Placering is non-empty, it overwrites the stored
        /// value with it. If Instruks was set to "A" and Placering is "B", reading gives "B". It
        /// stays "B" even after Placering is cleared, until Instruks is set again.
        /// </summary>
        public string Instruks
        {
            get
            {
                if (ShowPlacement)
                {
                    _instruks = Placering;
                }
                return _instruks;
            }
            set
            {
                _instruks = value;
            }
        }
        public int InstrukstypeID { get; set; }
        public bool AnvendPlacering { get; set; } //AnvendPlacering
        public DateTime? PlaceringAngivetDato { get; set; } //PlaceringAngivetDato
        public string Pakkestatus { get; set; }
        public string Placering { get; set; } //Placering


        //Værdier der ikke er i Databasen
        public bool ShowAdvisering
        {
            // Both texts come from AdviseringSendt, so this is true exactly when that value
            // differs from DateTime.MinValue, which is the value of an unset DateTime.
            get
            {
                return !string.IsNullOrEmpty(Advisering) && !string.IsNullOrEmpty(PlanlagtLev);
            }
        }
        public bool ShowPlacement
        {
            get
            {
                return !string.IsNullOrEmpty(Placering);
            }
        }


        public string Advisering
        {
            get
            {
                if (AdviseringSendt != DateTime.MinValue)
                {
                    return "Advisering: " + AdviseringSendt.ToShortTimeString();
                }
                return string.Empty;
            }
        }

        public string PlanlagtLev
        {

            get
            {
                if (AdviseringSendt != DateTime.MinValue)
                {
                    // The planned delivery time is fixed at 30 minutes after the advisory time.
                    // For example, 10:15 gives "Levering: 10:45" in the current culture's short
                    // time format.
                    return "Levering: " + AdviseringSendt.AddMinutes(30).ToShortTimeString(); ;
                }
                return string.Empty;
            }
        }

        public string ServiceCodeText
        {
            get => ServiceCodeHelper.GetServiceCodeDescriptions(ServiceCode);
        }

        public Color BackgroundColor
        {
            get
            {
                // Statuses 6, 20, 25 and 50 share one fixed background color. Any other status
                // returns null, leaving no color set.
                switch (this.DeliveryStatusID)
                {
                    case 6:
                    case 20:
                    case 25:
                    case 50:
                        return Color.FromHex("00536A");
                    default:
                        return null;
                }
            }
        }

        public Color TextColor
        {
            get
            {
                switch (this.DeliveryStatusID)
                {
                    case 6:
                    case 20:
                    case 25:
                        return null;
                    default:
                        return null;
                }
            }
        }

        public bool ShowAdr2
        {
            get { return !String.IsNullOrEmpty(DestAdr2); }
        }

        public double TotalWeight { get; set; }
        public double Vægt { get; set; }
        public double Volumen { get; set; }
        public double TotalVolume { get; set; }
        public DateTime Startrute { get; set; }
        public DateTime SlutRute { get; set; }

        //laves til decimaler med komma i stedet for punktum
        public string LeveringsStatus
        {
            get { return Leveringstype + " - " + DeliveryStatus; }
        }
        /// <summary>
        /// With da-DK the decimal separator is a comma, so 12.5 becomes "12,50 kg". The other
        /// Danish-formatted properties below work the same way with their own unit.
        /// </summary>
        public string WeightDanish
        {
            get { return Vægt.ToString("0.00", new System.Globalization.CultureInfo("da-DK")) + " kg"; }
        }
        public string VolumeDanish
        {
            get { return Volumen.ToString("0.00", new System.Globalization.CultureInfo("da-DK")) + " m3"; }
        }
        public string TotalWeightDanish
        {
            get { return TotalWeight.ToString("0.00", new System.Globalization.CultureInfo("da-DK")) + " kg"; }
        }
        public string TotalVolumeDanish
        {
            get { return TotalVolume.ToString("0.00", new System.Globalization.CultureInfo("da-DK")) + " m3"; }
        }

        public string DestFullAdr
        {
            // DestAdr and DestZip must be non-null because of Trim. Inputs " x " and "1234 " give
            // "x 1234".
            get { return (DestAdr.Trim() + " " + DestZip.Trim()); }
        }

        public string GroupByField
        {
            // Builds a grouping key with no separators from the service code, the lower-cased name
            // and address, and the delivery type. For example, "1", "AB", "x 1234" and 2 give
            // "1abx 12342". Lower-casing keeps case differences from splitting groups. DestName,
            // DestAdr and DestZip must be non-null.
            get { return ServiceCode + DestName.ToLower() + DestFullAdr.ToLower() + DeliveryType.ToString(); }
        }
        public string ZipCity
        {
            get { return DestZip + " " + DestCity; }
        }
        public string Quantity
        {
            get { return Colli.ToString() + " kolli"; ; }
        }
        /// <summary>
        /// Of these values, RouteStatus yields only CANCELED, DEFAULT, ACTUAL_DELIVERED,
        /// ACTUAL_PLANNED and COMING.
        /// </summary>
        public enum Status
        {
            CANCELED,//fravalgt
            DEFAULT,        // hvide baggrunde med sorte bogstaver
            DELIVERED,      // sorte baggrunde med hvide bogstaver
            PLANNED,        // hvide baggrunde med sorte bogstaver
            PUT_NO_RECEIPT, // sorte baggrunde med hvide bogstaver
            ARRIVAL_TERMINAL,  // sabgrøn baggrund med hvide bogstaver
            // exception to each of the previous, where the actual from database varies from planned
            ACTUAL_DELIVERED,      // sorte baggrunde med hvide bogstaver, 
            ACTUAL_PLANNED,        // hvide baggrunde med sorte bogstaver, rød bogstaver
            ACTUAL_ARRIVAL_TERMINAL,  // sabgrøn baggrund med hvide bogstaver
            COMING, // blå baggrund med hvide bogstaver / Undervejs
        }
        public Status RouteStatus
        {
            get
            {
                // Stops without Actual are always COMING. Otherwise DeliveryStatus, which must
                // then be non-null, is lower-cased before matching, so "Leveret" gives
                // ACTUAL_DELIVERED and any unlisted text gives DEFAULT.
                if (Actual)
                {
                    switch (DeliveryStatus.ToLower())
                    {
                        case "leveret":
                            return Status.ACTUAL_DELIVERED;
                        case "ruteplanlagt":
                            return Status.ACTUAL_PLANNED;
                        case "annulleret":
                            return Status.CANCELED;
                        default:
                            return Status.DEFAULT;
                    }
                }
                return Status.COMING;
            }
        }

        public string CustomerOrderRefDanish
        {
            get { return "Ordrenummer: " + CustomerOrderRef; }
        }

        /// <summary>
        /// A PrePayment of 1 or less, such as 0 or 1, shows the mobile number. Anything above, such
        /// as 1.5, shows DestTelephone.
        /// </summary>
        public string DestTelephoneToShow =>
            PrePayment <= 1 ? DestTelephone_Mob : DestTelephone;

        public bool ShowDestAdr2 =>
            !string.IsNullOrEmpty(DestAdr2);

        /// <summary>
        /// Delegates to the shared status list, so it throws unless statuses were loaded. An ID not
        /// in the list counts as closed, which makes IsClosed true.
        /// </summary>
        public bool IsOpen =>
            DeliveryStatusHelper.IsOpen(DeliveryStatusID);

        public bool IsClosed =>
            !IsOpen;

        /// <summary>
        /// Writes the new ID onto each stop that RouteHelper returns as a sibling of this one. This
        /// stop changes only if that list includes it, and nothing is sent to the server here.
        /// </summary>
        public void UpdateDeliveryStatus(int deliveryStatusID)
        {
            var routes = RouteHelper.GetSiblingRouteStops(this);
            foreach (var route in routes)
            {
                route.DeliveryStatusID = deliveryStatusID;
            }
        }

        /// <summary>
        /// True for any value other than exactly "1", including null or empty.
        /// </summary>
        public bool ShowLeveringskode =>
            ServiceCode != "1";

        public bool ShowInstrukser =>
            !string.IsNullOrEmpty(DeliveryText);

        public bool ShowInstruks =>
            !string.IsNullOrEmpty(Instruks);

        public bool ShowBemaerkninger =>
            !string.IsNullOrEmpty(DestRemark);

        /// <summary>
        /// Uses RoadName and HouseNumber rather than DestAdr. "Vej", 12, "1234" and "By" give "Vej
        /// 12, 1234 By", and an unset house number shows as 0.
        /// </summary>
        public string MapAddress =>
            $"{RoadName} {HouseNumber.ToString()}, {DestZip} {DestCity}";

        /// <summary>
        /// These are exact, case-sensitive comparisons, so "levering" sets none of the three flags.
        /// </summary>
        public bool IsLevering =>
            Leveringstype == "Levering";

        public bool IsAfhentning =>
            Leveringstype == "Afhentning";

        public bool IsReturnering =>
            Leveringstype == "Returnering";

        public int ManuelleScanSetting { get; set; }

    }
}
