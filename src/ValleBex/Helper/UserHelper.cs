/*
 * Signs users in against the backend and checks warehouse-admin credentials. Both send the
 * username and a hash of the password to User/SignIn and read the returned User. Only SignIn
 * changes stored state: after a 200 reply it writes the Basic Authorization header and the user
 * details into Settings, which SMSHelper later reads for its API calls. ConfirmWarehouseAdmin
 * makes the same request only to check the Title field.
 */
using ValleBex.Model;
using ValleBex.Data;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace ValleBex.Helper;

public static class UserHelper
{
    public static bool SignIn(string username, string password)
    {
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == NetworkAccess.None)
        {
            throw new NoNetworkException();
        }

        // From here on only the hash is used: it is sent in the query, encoded into the Basic
        // header and saved as Settings.Password.
        password = TELVIDEXHelper.Hash(password);

        var client = new RestSharp.RestClient(ApiModel.URI);
        var request = new RestSharp.RestRequest("User/SignIn?username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password), RestSharp.Method.Get);
        var response = client.Execute(request);

        // On any non-200 reply nothing in Settings changes and false is returned.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            // The header is saved before the body is parsed, so it stays stored even if
            // deserialization then fails.
            GenerateAndSaveBasicAuthHeader(username, password);

            var user = JsonConvert.DeserializeObject<User>(response.Content);

            Settings.LoggedIn = true;
            // Any title other than "Lager" marks the user as a chauffeur, including a null title.
            Settings.IsChauffeur = user.Title != "Lager";
            Settings.LicenseID = user.LicenseID;
            // The username is saved twice: under the Preferences key "username" and as
            // Settings.Username.
            Preferences.Set("username",username);
            Settings.UserID = user.ID;
            Settings.Username = username;
            Settings.Password = password;

            return true;
        }

        return false;
    }

    public static bool ConfirmWarehouseAdmin(string username, string password)
    {
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == NetworkAccess.None)
        {
            throw new NoNetworkException();
        }

        // Passwords shorter than five characters are rejected locally, before hashing or any
        // request.
        if (password.Length < 5)
        {
            return false;
        }

        password = TELVIDEXHelper.Hash(password);

        var client = new RestSharp.RestClient(ApiModel.URI);
        var request = new RestSharp.RestRequest("User/SignIn?username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password), RestSharp.Method.Get);
        var response = client.Execute(request);

        if (response.StatusCode == HttpStatusCode.OK)
        {
            var user = JsonConvert.DeserializeObject<User>(response.Content);

            // A 200 reply alone is not enough, because the title must equal "Lager" exactly,
            // case-sensitively.
            if (user.Title == "Lager")
            {
                return true;
            }
        }

        return false;
    }

    private static void GenerateAndSaveBasicAuthHeader(string username, string password)
    {
        // Builds an HTTP Basic value from "username:password" as ISO-8859-1 bytes. For example,
        // "a:b" gives bytes 0x61 0x3A 0x62, which is Base64 "YTpi", so the header is "Basic YTpi".
        var byteString = System.Text.Encoding.GetEncoding("ISO-8859-1")
                     .GetBytes(username + ":" + password);

        var base64String = System.Convert.ToBase64String(byteString);

        var basicAuthHeader = "Basic " + base64String;
        Settings.BasicAuthHeader = basicAuthHeader;
    }
}
