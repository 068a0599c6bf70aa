using ValleBex.Model;

namespace ValleBex
{
    public static class DeliveryServiceHelper
    {
        public static void ResetData(bool clearToBeDeliveredDataPackage = true, bool clearToBeSentDataPackageList = true, bool clearToBeDeliveredTourList = true)
        {
            if (clearToBeDeliveredDataPackage)
            {
                App.CurrentDeliveryDataPackage = null;
            }

            if (clearToBeSentDataPackageList)
            {
                App.CompletedDataPackages.Clear();
            }

            if (clearToBeDeliveredTourList)
            {
                App.ToBeDeliveredTourList.Clear();
            }
        }

        public static async Task<DeliveryDataPackage?> GetAllLocalDeliveryPackage()
        {
            var dataPackage = App.CurrentDeliveryDataPackage;

            return dataPackage;
        }

        public static async Task<UserAuthModel?> AdminTakeOverDelivery(AdminValidationModel admin)
        {
            try
            {
                #region PreMigration In house tokens
                var loggedInUser = App.MApp.UserAuthModel;

                return loggedInUser;
                #endregion
            }
            catch (Exception ex)
            {
                App.MApp.TileHome.IsPersonelInfoLoaded = false;
                return null;
            }
        }
    }
}
