using ValleBex.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace ValleBex
{
    public class AuthenticationService
    {
        private static UserAuthModel _currrentUser;
        public UserAuthModel CurrentUser
        {
            get { return _currrentUser; }
        }

        private readonly IHttpClientService _httpClientService;
        public AuthenticationService()
        {
            _httpClientService = new HttpClientService();
        }

        public async Task<bool> DriverIsRegistered(string cpr)
        {
            var driver = await _httpClientService.DriverIsRegistered(cpr);

            return driver != null ? true : false;
        }

        public async Task<UserAuthModel?> Authenticate(string? email=null, string? password = null, string? cpr = null)
        {
            var user = await _httpClientService.AuthenticateAsync(new UserAuthModel(email,password));

            _currrentUser = user;

            return user;
        }

        public async Task<UserAuthModel?> RefreshToken()
        {
            if (_currrentUser==null)
            {
                return null;
            }

            var refreshToken = _currrentUser.RefreshToken;

            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                _currrentUser = null;
                return null;
            }

            var user = await _httpClientService.RefreshTokenAsync(_currrentUser);

            _currrentUser = user;

            return user;
        }

        public void Logout()
        {
            DeliveryServiceHelper.ResetData();
            _currrentUser = null;
        }
    }
}
