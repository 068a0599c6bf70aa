/*
 * Wraps the back-end calls a delivery app makes for routes, stops, comments and pauses, and keeps
 * the downloaded stop rows in shared static state. FetchAllUsersRouteStops fills AllRouteStops,
 * which BindCurrentRouteStopList, GetSiblingRouteStops, GetColli and both PrepareRouteStop
 * variants all read. So it must succeed before any of those run. The server returns one row per
 * package, and several methods fold rows into one stop, copying the first row's fields and summing
 * weight, volume or colli. Comment, pause and route-stop calls send the username and password with
 * each request. The historic-route calls send Settings.BasicAuthHeader instead.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using System.Reflection;
using Newtonsoft.Json.Linq;
using ValleBex.Data;
using ValleBex.Model;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using RestSharp;

namespace ValleBex.Helper
{
	public static class RouteHelper
	{
        /// <summary>
        /// Rebuilt as a new collection on each BindCurrentRouteStopList call rather than changed in
        /// place, so anything bound to the old instance has to re-read this field.
        /// </summary>
        public static ObservableCollection<RouteStop> CurrentRouteStopList;
        /// <summary>
        /// Holds one row per package, possibly many per stop, as last downloaded by
        /// FetchAllUsersRouteStops; a failed or offline fetch leaves the previous list in place.
        /// </summary>
        public static List<RouteStop> AllRouteStops
        {
            get; set;
        }

        /// <summary>
        /// Set by LoadHistoricRoutes, newest drive date first.
        /// </summary>
        public static List<HistoricRoute> HistoricRoutes
        {
            get; set;
        }

        public static RouteStop CurrentRouteStop
        {
            get; set;
        }

        public static Route CurrentRoute
        {
            get; set;
        }

		/// <summary>
		/// Throws NoNetworkException when offline; GetStringAsync throws on a non-success status,
		/// so an error reply never reaches the deserializer.
		/// </summary>
		public async static Task<List<CommentModel>> GetComments(RouteStop routestop)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.None)
				throw new NoNetworkException();

				using (HttpClient myClient = new HttpClient())
				{

				var uri = new Uri(String.Format(ApiModel.URI + "Rute/GetComments?username={0}&password={1}&deliveryid={2}", Uri.EscapeDataString(Settings.Username), Uri.EscapeDataString(Settings.Password), routestop.DeliveryID));
				String JSON;
				JSON = await myClient.GetStringAsync(uri);

				var returnObject = JsonConvert.DeserializeObject<List<CommentModel>>(JSON, TELVIDEXHelper.IgnoreNullSettings);
				// Newest comment first: CreateDate values 10:00 and 12:00 come back as 12:00,
				// 10:00.
				return returnObject.OrderByDescending(c => c.CreateDate).ToList();
			}
		}

		/// <summary>
		/// Asks for the pause of one route; the server answers with a list and only its first
		/// element is returned.
		/// </summary>
		public async static Task<PauseModel> GetPause(int routeId)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoNetworkException();

            using (HttpClient myClient = new HttpClient())
            {
                var uri = new Uri(String.Format(ApiModel.URI + "Pause/Get?username={0}&password={1}&routeId={2}", Uri.EscapeDataString(Settings.Username), Uri.EscapeDataString(Settings.Password), routeId));
                String JSON;
                JSON = await myClient.GetStringAsync(uri);

                return JsonConvert.DeserializeObject<List<PauseModel>>(JSON, TELVIDEXHelper.IgnoreNullSettings)[0];

            }

        }

        /// <summary>
        /// Returns false rather than throwing when the server rejects the save; only a missing
        /// network or a transport error throws.
        /// </summary>
        public async static Task<bool> SavePause(int routeId, DateTime pauseStart, DateTime pauseEnd)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoNetworkException();

            using (HttpClient myClient = new HttpClient())
            {
                JObject data = new JObject();
                data.Add("Username", Settings.Username);
                data.Add("Password", Settings.Password);
                data.Add("RouteId", routeId.ToString());
                // Both times go as DateTime.Ticks in decimal text, so the server sees the raw tick
                // count without any time-zone offset; the DateTime Kind is not sent.
                data.Add("PauseStartTicks", pauseStart.Ticks.ToString());
                data.Add("PauseEndTicks", pauseEnd.Ticks.ToString());
                var uri = new Uri(ApiModel.URI + "Pause/Save");
                var response = await myClient.PostAsync(uri, new StringContent(data.ToString(), Encoding.UTF8, "application/Json"));
                return response.IsSuccessStatusCode;
            }

        }

		/// <summary>
		/// Like SavePause, it reports server rejection as false instead of an exception.
		/// </summary>
		public async static Task<bool> WriteComment(RouteStop routestop, string comment)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.None)
        		throw new NoNetworkException();

            using (HttpClient myClient = new HttpClient())
            {
                JObject data = new JObject();
                data.Add("Username", Settings.Username);
                data.Add("Password", Settings.Password);
                data.Add("Comment", comment);
                data.Add("DeliveryId", routestop.DeliveryID);

                var uri = new Uri(ApiModel.URI + "Rute/WriteComment");
                var response = await myClient.PostAsync(uri, new StringContent(data.ToString(), Encoding.UTF8, "application/json"));
                return response.IsSuccessStatusCode;
            }

        }

        /// <summary>
        /// Builds the list shown for one route: rows with the route's DeliveryDate and RouteRef,
        /// one merged RouteStop per GroupByField value. Requires AllRouteStops to be loaded.
        /// </summary>
        public static void BindCurrentRouteStopList(Route route)
        {
            // Every field comes from the group's first row except TotalWeight and TotalVolume,
            // which are summed. Two rows with Vægt 2 and 3 give Vægt 2 and TotalWeight 5. Fields
            // not listed here, such as pakke_ID, stay at their defaults.
            var q = AllRouteStops.Where(r => r.Date == route.DeliveryDate && r.RouteRef == route.RouteRef)
                .ToList().GroupBy(st => st.GroupByField)
                .OrderBy(newGroup => newGroup.Key)
                .Select(newGroup => new RouteStop
                {
                    Date =  newGroup.Select(s => s.Date).First(),
                    DeliveryID = newGroup.Select(s => s.DeliveryID).First(),
                    CustomerID = newGroup.Select(s => s.CustomerID).First(),
                    StopNrTekst = newGroup.Select(s => s.StopNrTekst).First(),
                    pakke_indhold = newGroup.Select(s => s.pakke_indhold).First(),
                    DestName = newGroup.Select(d => d.DestName).First(),
                    DestAttention = newGroup.Select(d => d.DestAttention).First(),
                    DestAdr = newGroup.Select(d => d.DestAdr).First(),
                    DestAdr2 = newGroup.Select(d => d.DestAdr2).First(),
                    DestZip = newGroup.Select(d => d.DestZip).First(),
                    DestCity = newGroup.Select(d => d.DestCity).First(),
                    DestContact = newGroup.Select(d => d.DestContact).First(),
                    DestTelephone_Mob = newGroup.Select(d => d.DestTelephone_Mob).First(),
                    DestTelephone = newGroup.Select(d => d.DestTelephone).First(),
                    DestMail = newGroup.Select(d => d.DestMail).First(),
                    DelTime = newGroup.Select(d => d.DelTime).First(),
                    Time_first = newGroup.Select(d => d.Time_first).First(),
                    Time_last = newGroup.Select(d => d.Time_last).First(),
                    DeliveryText = newGroup.Select(d => d.DeliveryText).First(),
                    DeliveryStatusID = newGroup.Select(d => d.DeliveryStatusID).First(),
                    DestRemark = newGroup.Select(d => d.DestRemark).First(),
                    DeliveryStatus = newGroup.Select(d => d.DeliveryStatus).First(),
                    Chauffør = newGroup.Select(d => d.Chauffør).First(),
                    ChaufførTlf = newGroup.Select(d => d.ChaufførTlf).First(),
                    Leverandør = newGroup.Select(d => d.Leverandør).First(),
                    CustomerOrderRef = newGroup.Select(d => d.CustomerOrderRef).First(),
                    StopNr = newGroup.Select(d => d.StopNr).First(),
                    Leveringstype = newGroup.Select(d => d.Leveringstype).First(),
                    RouteRef = newGroup.Select(d => d.RouteRef).First(),
                    Actual = newGroup.Select(d => d.Actual).First(),
                    ActualRouteId = newGroup.Select(d => d.ActualRouteId).First(),
                    NewDriverComment = newGroup.Select(d => d.NewDriverComment).First(),
                    Vægt = newGroup.Select(d => d.Vægt).First(),
                    TotalWeight = newGroup.Sum(w => w.Vægt),
                    Colli = newGroup.Select(s => s.Colli).First(),
                    Volumen = newGroup.Select(d => d.Volumen).First(),
                    TotalVolume = newGroup.Sum(t => t.Volumen),
                    ServiceCode = newGroup.Select(d => d.ServiceCode).First(),
                    AdviseringSendt = newGroup.Select(d => d.AdviseringSendt).First(),
                    TVArrivalTime = newGroup.Select(d => d.TVArrivalTime).First(),
                    HouseNumber = newGroup.Select(d => d.HouseNumber).First(),
                    RoadName = newGroup.Select(d => d.RoadName).First(),
                    RouteStopGroupBy = newGroup.Select(d => d.RouteStopGroupBy).First(),
                    ManuelleScanSetting = newGroup.Select(d => d.ManuelleScanSetting).First(),
                    Placering = newGroup.Select(d => d.Placering).First(),
                    AnvendPlacering = newGroup.Select(d => d.AnvendPlacering).First(),
                    PlaceringAngivetDato = newGroup.Select(d => d.PlaceringAngivetDato).First()
                });

            var temp = new List<RouteStop>();
            foreach (var s in q)
            {
                temp.Add(s);
            }
            // The earlier ordering by group key is replaced here; the final order is by StopNr,
            // with ties kept in group-key order because OrderBy is stable.
            temp = temp.OrderBy(st => st.StopNr).ToList();
            CurrentRouteStopList = new ObservableCollection<RouteStop>(temp);
        }

        /// <summary>
        /// Fails silently: offline, a non-OK status or a null body all leave AllRouteStops
        /// unchanged, so callers cannot tell a refresh from a miss.
        /// </summary>
        public static async Task FetchAllUsersRouteStops()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.None)
            {
                using var client = new RestClient(ApiModel.URI);
                // This call sends TELVIDEXHelper.Hash of the password, while the comment and pause
                // calls send Settings.Password as stored.
                var request = new RestRequest("Rute/Get?username=" + Uri.EscapeDataString(Settings.Username) + "&password=" + Uri.EscapeDataString(TELVIDEXHelper.Hash(Settings.Password)));

                var response = await client.ExecuteAsync(request);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var tempAllRouteStops = JsonConvert.DeserializeObject<List<RouteStop>>(response.Content, TELVIDEXHelper.IgnoreNullSettings);
                    if(tempAllRouteStops != null)
                        AllRouteStops = tempAllRouteStops;
                }
            }
        }

        /// <summary>
        /// Logs the message to the console and rethrows, so callers still see the original
        /// exception.
        /// </summary>
        public static async Task LoadHistoricRoutes()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoNetworkException();

            try
            {
                using var client = new RestClient(ApiModel.URI);
                var request = new RestRequest("historicroute/GetHistoricRoutes?userId=" + Settings.UserID.ToString());
                request.AddHeader("Authorization", Settings.BasicAuthHeader);
                var response = await client.ExecuteAsync(request);
                var historicRoutes = JsonConvert.DeserializeObject<List<HistoricRoute>>(response.Content, TELVIDEXHelper.IgnoreNullSettings);
                // Sorted by DriveDate descending, then RouteID ascending among routes driven the
                // same day.
                HistoricRoutes = historicRoutes.OrderByDescending(i => i.DriveDate).ThenBy(p => p.RouteID).ToList();
            }
            catch (JsonException jex)
            {
                Console.WriteLine("JsonException:" + jex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception:" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Collapses the package rows of one historic route into one entry per GroupByField,
        /// keeping only the first row's address, name and stop-number fields, then orders by
        /// StopNr.
        /// </summary>
        public async static Task<List<HistoricRouteStop>> GetHistoricRouteStop(int actualRouteID)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
                throw new NoNetworkException();

            using var client = new RestClient(ApiModel.URI);
            var request = new RestRequest("historicroute/GetHistoricRouteDetails?actualRouteid=" + actualRouteID.ToString());
            request.AddHeader("Authorization", Settings.BasicAuthHeader);
            var response = await client.ExecuteAsync(request);
            // Unlike the other calls this deserializes with default settings, not
            // TELVIDEXHelper.IgnoreNullSettings.
            var allStops = JsonConvert.DeserializeObject<List<HistoricRouteStop>>(response.Content);
            return allStops.GroupBy(route => route.GroupByField)
                    .Select(stop => new HistoricRouteStop
                    {
                        DestAdr = stop.First().DestAdr,
                        DestAdr2 = stop.First().DestAdr2,
                        DestCity = stop.First().DestCity,
                        DestZip = stop.First().DestZip,
                        DestContact = stop.First().DestContact,
                        DestName = stop.First().DestName,
                        StopNrTekst = stop.First().StopNrTekst,
                        StopNr = stop.First().StopNr
                    }).OrderBy(i => i.StopNr).ToList();
        }

        /// <summary>
        /// Produces one ColliModel per package row at the same date, address and recipient name,
        /// each starting unscanned. RouteRef and RouteStopGroupBy are not checked, so rows from
        /// another route to the same place are included.
        /// </summary>
        public static List<ColliModel> GetColli(RouteStop currentRouteStop)
        {
            List<RouteStop> siblingRouteStops = GetSiblingRouteStops(currentRouteStop);
            List<ColliModel> colliModel = new List<ColliModel>();
            foreach (RouteStop rs in siblingRouteStops)
            {
                var colli = new ColliModel()
                { 
                   Barcode = rs.pakke_ID,
                   Content =  rs.pakke_indhold,
                   IsScanned = false,
                   Status =  rs.Pakkestatus
                };
                colliModel.Add(colli);
            }
            return colliModel;

        }

        /// <summary>
        /// Matches on Date, DestAdr and DestName only, using exact string equality, so a difference
        /// in case or spacing counts as another address.
        /// </summary>
        public static List<RouteStop> GetSiblingRouteStops(RouteStop currentRouteStop)
        {
            return AllRouteStops.Where(s => s.Date == currentRouteStop.Date && s.DestAdr == currentRouteStop.DestAdr
                   && s.DestName == currentRouteStop.DestName).ToList();
        }

        /// <summary>
        /// Merges every row sharing the stop's RouteStopGroupBy, Date, DestAdr and DestName into
        /// one copy of the first row, with totals rebuilt from zero.
        /// </summary>
        public static RouteStop PrepareRouteStop1(RouteStop currentRouteStop)
        {
            var currentRouteStops = AllRouteStops.Where(s => s.RouteStopGroupBy == currentRouteStop.RouteStopGroupBy && s.Date == currentRouteStop.Date && s.DestAdr == currentRouteStop.DestAdr
                   && s.DestName == currentRouteStop.DestName).ToList();
            RouteStop copyRouteStopProperties = null;
            if(currentRouteStops.Count>0)
            {
                copyRouteStopProperties = new RouteStop();
                CopyProperties(currentRouteStops[0], copyRouteStopProperties);
                // Reset because the loop below adds each row's Colli, including the first row's
                // own.
                copyRouteStopProperties.Colli = 0;
            }
            copyRouteStopProperties.TotalVolume = 0;
            copyRouteStopProperties.TotalWeight = 0;
            copyRouteStopProperties.pakker_indhold = new List<string>();

            // Sums over every matching row, duplicates included; rows with Volumen 1, 1 and 3 give
            // TotalVolume 5.
            foreach (var s in currentRouteStops)
            {
                if (!string.IsNullOrEmpty(s.pakke_indhold))
                {                   
                    copyRouteStopProperties.pakker_indhold.Add(s.pakke_indhold.Trim());
                }
                copyRouteStopProperties.TotalVolume += s.Volumen;
                copyRouteStopProperties.TotalWeight += s.Vægt;
                
                copyRouteStopProperties.Colli += s.Colli;
            }

            // Gives the list a placeholder entry when no row had contents, so it is never shown
            // empty.
            if(copyRouteStopProperties.pakker_indhold != null && copyRouteStopProperties.pakker_indhold.Count == 0)
            {
                copyRouteStopProperties.pakker_indhold.Add("(Ikke oplyst)");
            }

            return copyRouteStopProperties;
        }

        /// <summary>
        /// Same merge as PrepareRouteStop1, but colli and contents count each DeliveryID once,
        /// while weight and volume sum all rows.
        /// </summary>
        public static RouteStop PrepareRouteStop(RouteStop currentRouteStop)
        {
            
            // Distinct keeps the first row seen for each DeliveryID. Rows A and B with DeliveryID
            // 1 and Colli 2 each, plus C with DeliveryID 2 and Colli 1, give Colli 2 + 1 = 3.
            var currentRouteStops = AllRouteStops.Where(s => s.RouteStopGroupBy == currentRouteStop.RouteStopGroupBy && s.Date == currentRouteStop.Date && s.DestAdr == currentRouteStop.DestAdr
                   && s.DestName == currentRouteStop.DestName).Distinct(new RouteStopComparer()).ToList();

            RouteStop copyRouteStopProperties = null;
            if (currentRouteStops.Count > 0)
            {
                copyRouteStopProperties = new RouteStop();
                CopyProperties(currentRouteStops[0], copyRouteStopProperties);
                copyRouteStopProperties.Colli = 0;
            }
            // Same filter as above without Distinct, so duplicate DeliveryIDs add their volume and
            // weight more than once; A, B and C with Volumen 1, 1 and 3 sum to 5.
            var sameAddressStops = AllRouteStops.Where(s => s.RouteStopGroupBy == currentRouteStop.RouteStopGroupBy && s.Date == currentRouteStop.Date && s.DestAdr == currentRouteStop.DestAdr
                   && s.DestName == currentRouteStop.DestName).ToList();
            // Adds the sum to the TotalVolume copied from the first row by CopyProperties, since
            // it is not reset first.
            copyRouteStopProperties.TotalVolume += sameAddressStops.Sum(s => s.Volumen);
            copyRouteStopProperties.TotalWeight += sameAddressStops.Sum(s => s.Vægt);
            // A new list, so the copy does not share the pakker_indhold list that CopyProperties
            // set from the first row.
            copyRouteStopProperties.pakker_indhold = new List<string>();

            foreach (var s in currentRouteStops)
            {
                if (!string.IsNullOrEmpty(s.pakke_indhold))                
                    copyRouteStopProperties.pakker_indhold.Add(s.pakke_indhold.Trim());
                
                copyRouteStopProperties.Colli += s.Colli;
            }

            if (copyRouteStopProperties.pakker_indhold != null && copyRouteStopProperties.pakker_indhold.Count == 0)
                copyRouteStopProperties.pakker_indhold.Add("(Ikke oplyst)");

            return copyRouteStopProperties;
        }

        /// <summary>
        /// Shallow copy by property name: every public instance property of the source is written
        /// to the destination's property with that name when it exists and has a setter. Others are
        /// skipped. Reference-type values such as lists end up shared by both objects. A null on
        /// either side does nothing.
        /// </summary>
        public static void CopyProperties(Object source, Object destination)
        {
            if (source == null || destination == null)
                return;

            Type type1 = source.GetType();
            Type type2 = destination.GetType();

            PropertyInfo[] properties = type1.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var p1 in properties)
            {
                PropertyInfo p2 = type2.GetProperty(p1.Name);

                if (p2 != null && p2.CanWrite)
                {
                    var oValue = p1.GetValue(source, null);

                    p2.SetValue(destination, oValue, null);
                }
            }
        }

        /// <summary>
        /// Makes Distinct treat rows with the same DeliveryID as one, whatever their other fields.
        /// </summary>
        private class RouteStopComparer : IEqualityComparer<RouteStop>
        {
            public bool Equals(RouteStop x, RouteStop y)
            {
                return x.DeliveryID == y.DeliveryID;
            }

            /// <summary>
            /// Hashes only DeliveryID, matching Equals, so equal rows always fall in the same
            /// bucket.
            /// </summary>
            public int GetHashCode(RouteStop obj)
            {
                return obj.DeliveryID.GetHashCode();
            }
        }
	}
}
