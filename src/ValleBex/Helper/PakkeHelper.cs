/*
 * Sends delivery evidence and updates to the web API: a downsized photo, a signature image already
 * saved in the cache folder, a package status record and a changed delivery. Each call creates its
 * own RestClient on ApiModel.URI and first throws NoNetworkException when offline, outside any
 * catch. Both uploads post multipart form data to the same endpoint, told apart by the imageType
 * field. They return the server's JSON string, or an empty string on failure.
 */
using ValleBex.Model;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using Mopups.Services;
using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;

namespace ValleBex.Helper
{
    public static class PakkeHelper
    {
        /// <summary>
        /// This value is public and mutable. UploadSignature uses it both as the form part name and
        /// as the suffix of the cached file path, so the signature file must be saved under the
        /// delivery ID followed by this exact name.
        /// </summary>
        public static string SignatureFileName = "Signature.jpeg";

        public static async Task<string> UploadPhoto(string deliveryId, FileResult image)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            try
            {
                // A null image means there is nothing to upload, so it returns an empty string
                // without sending a request.
                if (image == null)
                {
                    return "";
                }
                // resize image and save as new file
                string localFilePath = Path.Combine(FileSystem.CacheDirectory, image.FileName);
                
                using (var sourceStream = await image.OpenReadAsync())
                {
                    IImage sourceImage = PlatformImage.FromStream(sourceStream);
                    // Downsize keeps the aspect ratio and caps the longer side at 1280, so a
                    // 4000×3000 photo becomes 1280×960. disposeOriginal releases the source image.
                    // The resized copy overwrites any cached file with the same name.
                    using var resizedImage = sourceImage.Downsize(maxWidthOrHeight: 1280, disposeOriginal: true);
                    
                    using (FileStream localFileStream = File.Create(localFilePath))
                    using (var resizedStream = resizedImage.AsStream(ImageFormat.Jpeg))
                    {
                        await resizedStream.CopyToAsync(localFileStream);
                        // Length is read after the copy, while the stream is still open. Since
                        // 1048576 bytes make one MB, a 524288-byte file logs 0.50 MB.
                        double mb_size = localFileStream.Length / 1048576.0; // that is in megabytes
                        Console.WriteLine($"Image size: {mb_size:F2} MB");
                    }
                }

                // The file streams are closed by this point, so the upload reads the complete JPEG
                // from disk.
                using var client = new RestClient(ApiModel.URI);
                var request = new RestRequest("Pakke/UploadFile/", Method.Post);
                request.AddFile(image.FileName, localFilePath);
                request.AddParameter("deliveryId", deliveryId);
                request.AddParameter("imageType", FileType.IMG.ToString());
                var response = await client.ExecuteAsync(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }
                // The response body is parsed as a JSON string. Any exception inside the try,
                // including I/O or parsing errors, ends in an empty string.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }


        public static async Task<string> UploadSignature(string deliveryId)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            try
            {
                using var client = new RestClient(ApiModel.URI);
                var request = new RestRequest("Pakke/UploadFile/", Method.Post);
                // For delivery ID 123, the file read is CacheDirectory/123Signature.jpeg, while
                // the form part is named just Signature.jpeg.
                string localPath = Path.Combine(FileSystem.CacheDirectory, deliveryId + SignatureFileName);
                request.AddFile(SignatureFileName, localPath);
                request.AddParameter("deliveryId", deliveryId);
                request.AddParameter("imageType", FileType.SIG.ToString());

                var response = await client.ExecuteAsync(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends the status as an indented JSON body. It returns true only for HTTP 200, and false
        /// for other statuses or any exception.
        /// </summary>
        public static async Task<bool> InsertStatus(DeliveryPakkeStatus status)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            try
            {
                using var client = new RestClient(ApiModel.URI);
                var request = new RestRequest("v1/pakkestatus/insert", Method.Post);
                request.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
                request.AddHeader("Content-Type", "application/json");
                var dto = Newtonsoft.Json.JsonConvert.SerializeObject(status, Newtonsoft.Json.Formatting.Indented);
                request.AddParameter("application/json", dto, ParameterType.RequestBody);

                var response = await client.ExecuteAsync(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
                Console.WriteLine(response.Content);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }


        /// <summary>
        /// A synchronous PUT that blocks the calling thread. It has no catch, so exceptions from
        /// building or sending the request reach the caller.
        /// </summary>
        public static bool Update(Delivery delivery)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new NoNetworkException();
            }
            using var client = new RestClient(ApiModel.URI);
            var request = new RestRequest("Delivery/Update/", Method.Put);
            request.AddHeader("Authorization", Data.Settings.BasicAuthHeader);
            request.AddHeader("Content-Type", "application/json");
            var dto = Newtonsoft.Json.JsonConvert.SerializeObject(delivery);
            request.AddParameter("application/json", dto, ParameterType.RequestBody);

            var response = client.Execute(request);
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
