/*
 * Wraps the shop backend's REST endpoints for the customer app. Each method builds a URL from the
 * base url and its arguments, sends a GET or a JSON POST through the instance's single HttpClient,
 * and deserializes the reply body into a ResponseObj of the expected type. The constructor sets
 * the JSON Accept header and the APICODE header once, and moves url, imgUrl and mapsUrl to the
 * MIVIFEN_SERVER host when that variable is set, so every later call from the instance uses both.
 * Only CustomerLogin catches failures, and it falls back to InternetStatus to explain them; the
 * other request methods let network and parse exceptions reach the caller. PushCrashReport
 * collects device and user details for an exception and posts them, ignoring any failure to send.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Internals;

namespace MiviFen.Models
{
    using Entities;

    /// <summary>
    /// Each instance owns its own HttpClient and its own copy of the addresses as they stood when
    /// it was constructed. Changing MIVIFEN_SERVER later does not move an instance that already
    /// exists.
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// The default headers set in the constructor ride on every request sent through this
        /// client, so anything assigned here in its place has to carry the same Accept and APICODE
        /// headers.
        /// </summary>
        public HttpClient _Client;
        public string url = "https://api.shopservice.example/api/";

        /// <summary>
        /// Has no trailing slash, matching Server, which is trimmed the same way; under an override
        /// this field becomes exactly the Server value.
        /// </summary>
        public string imgUrl = "https://api.shopservice.example";

        public string apikey = "YOUR_GOOGLE_MAPS_API_KEY";

        /// <summary>
        /// Base of Google's Maps web services (geocode, place autocomplete, place details).
        /// </summary>
        public string mapsUrl = "https://maps.googleapis.com/";

        /// <summary>
        /// The one address setting: the environment variable MIVIFEN_SERVER, e.g.
        /// http://127.0.0.1:5080. When it is set, the API (url), the images (imgUrl), Google's Maps
        /// web services (mapsUrl, MapsBase) and the payment page (PaymentBase) are all asked at that
        /// server instead of at the real addresses, which stay the defaults. It is read each time,
        /// so it applies to every ApiService created after it is set.
        /// </summary>
        public static string Server
        {
            get { return Environment.GetEnvironmentVariable("MIVIFEN_SERVER")?.TrimEnd('/'); }
        }

        /// <summary>
        /// mapsUrl for code that has no ApiService instance (SearchModel.Places).
        /// </summary>
        public static string MapsBase
        {
            get { return string.IsNullOrEmpty(Server) ? "https://maps.googleapis.com/" : Server + "/"; }
        }

        /// <summary>
        /// Base of the payment gateway's pages (PaymentGateway).
        /// </summary>
        public static string PaymentBase
        {
            // Built the same way as MapsBase, so both the maps calls and the payment pages go to
            // the one override host when it is set.
            get { return string.IsNullOrEmpty(Server) ? "https://payment.store.example/" : Server + "/"; }
        }


        public ApiService()
        {
            _Client = new HttpClient();
            // Clearing first means the Accept header holds only application/json, whatever the
            // client started with.
            _Client.DefaultRequestHeaders.Accept.Clear();
            _Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Added to the default headers, so this code goes out on every GET and POST that this
            // instance makes.
            _Client.DefaultRequestHeaders.Add("APICODE", "YOUR_API_CODE");
            // Server is read again here, and the three instance bases are overwritten only when it
            // is non-empty. Otherwise the field initializers above stay in force.
            if (!string.IsNullOrEmpty(Server))
            {
                url = Server + "/api/";
                imgUrl = Server;
                // Reuses MapsBase so that the instance and static forms of the maps address cannot
                // differ.
                mapsUrl = MapsBase;
            }
        }

        #region Login
        /// <summary>
        /// The only request method that catches exceptions. On any failure it returns a ResponseObj
        /// rather than throwing, and it adds a message only when the device reports no connection.
        /// </summary>
        public async Task<ResponseObj<Customer>> CustomerLogin(string MobileNo,string token,string DeviceType)
        {
            // Created up front so that a failure before deserialization still returns a non-null
            // object with default values.
            ResponseObj<Customer> response = new ResponseObj<Customer>();
            try
            {
                HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Login/CustomerLogin?MobileNo=" + MobileNo + "&DeviceID=" + token + "&DeviceType=" + DeviceType);
                var content = await httpResponse.Content.ReadAsStringAsync();
                // The body is parsed whatever the HTTP status is, because GetAsync does not throw
                // on error codes. An empty body gives null, and that null is what is returned.
                response = JsonConvert.DeserializeObject<ResponseObj<Customer>>(content);
            }
            catch (Exception)
            {
                // Connectivity is checked only after a failure. If the device is online, for
                // example when the server sent malformed JSON, the default object from above is
                // returned with no message.
                if (InternetStatus()== false)
                {
                    response.Message = "Please check internet Conectivity";
                    return response;
                }
            }
            return response;
        }

        public async Task<ResponseObj<OTPMobileVerification>> VerifyMobileNo(string MobileNo,string name)
        {
            // Like the other methods below, this has no try/catch. HttpRequestException, a
            // timeout's TaskCanceledException or a JSON parse error propagates to the caller.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Agent/VerifyMobileNo?MobileNo=" + MobileNo);
            var content = await httpResponse.Content.ReadAsStringAsync();
            // The parsed body is what is returned, and it is null if the body is empty.
            return JsonConvert.DeserializeObject<ResponseObj<OTPMobileVerification>>(content);
        }


        public async Task<ResponseObj<Customer>> CreateCustomer(CustomerRegisterModel obj)
        {
            // The model is serialized with Newtonsoft's default settings, so the property names
            // are sent as they appear in CustomerRegisterModel.
            var json = JsonConvert.SerializeObject(obj);
            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponse = await _Client.PostAsync(url + "Agent/CreateCustomer", stringContent);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<Customer>>(content);
        }

        public async Task<ResponseObj<List<Marketing>>> AllMarketingInfo()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Agent/AllMarketingInfo");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<Marketing>>>(content);
        }


        #endregion

        public async Task<ResponseObj<Coupon>> UpdateOrderByCouponAndWallet(int CustomerOrderId,string CouponCode,bool UseWallet)
        {
            // A bool placed in a string concatenation becomes "True" or "False", so UseWallet true
            // sends "&UseWallet=True".
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/UpdateOrderByCouponAndWallet?CustomerOrderId=" + CustomerOrderId + "&CouponCode=" + CouponCode+ "&UseWallet=" + UseWallet);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<Coupon>>(content);
        }


        public async Task<ResponseObj<Coupon>> ApplyAndCancelCoupon(int CustomerOrderId,string CouponCode,string Action)
        {
            // Action is sent as given, so the same endpoint applies or cancels depending on the
            // text the caller passes.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/ApplyAndCancelCoupon?CustomerOrderId=" + CustomerOrderId + "&CouponCode=" + CouponCode+ "&Action=" + Action);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<Coupon>>(content);
        }


        public async Task<ResponseObj<Customer>> IsWalletUse(int CustomerOrderId, bool Action)
        {
            // Here Action is a bool and is sent as "True" or "False", unlike the string Action of
            // ApplyAndCancelCoupon.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/IsWalletUse?CustomerOrderId=" + CustomerOrderId + "&Action=" + Action);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<Customer>>(content);
        }

        public async Task<ResponseObj<CustomerOrderDetailsModel>> CreateOrder(CustomerOrderModel obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            // CreateOrder and CreateOrderForItem send the same model type and expect the same
            // reply type, and they differ only in the endpoint path.
            HttpResponseMessage httpResponse = await _Client.PostAsync(url + "CustomerOrder/CreateOrder", stringContent);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrderDetailsModel>>(content);
        }

        public async Task<ResponseObj<CustomerOrderDetailsModel>> CreateOrderForItem(CustomerOrderModel obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponse = await _Client.PostAsync(url + "CustomerOrder/CreateOrderForItem", stringContent);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrderDetailsModel>>(content);
        }


        public async Task<ResponseObj<CustomerOrder>> CustomerUpdateStatus(int CustomerOrderId, int status)
        {
            // This overload sends only the order and the status id. The four-argument overload
            // below calls the same endpoint and also sends payment fields.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/CustomerUpdateStatus?CustomerOrderId=" + CustomerOrderId + "&OrderStatusId=" + status);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrder>>(content);
        }

        public async Task<ResponseObj<CustomerOrder>> CustomerUpdateItemStatus(int CustomerOrderId, int status, string PaymentAt,string PaymentFrom)
        {
            // isPaid is always sent as false, with an empty OnlinePaytmPaymentResponse, whatever
            // the PaymentAt and PaymentFrom values are.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/CustomerUpdateItemStatus?CustomerOrderId=" + CustomerOrderId + "&OrderStatusId=" + status + "&PaymentAt=" + PaymentAt+ "&PaymentFrom=" + PaymentFrom+ "&isPaid=false&OnlinePaytmPaymentResponse=");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrder>>(content);
        }

        public async Task<ResponseObj<CustomerOrder>> CustomerUpdateStatus(int CustomerOrderId, int status, string PaymentAt,string PaymentFrom)
        {
            // Same query as CustomerUpdateItemStatus except for the endpoint, again with isPaid
            // fixed to false.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/CustomerUpdateStatus?CustomerOrderId=" + CustomerOrderId + "&OrderStatusId=" + status+ "&PaymentAt=" + PaymentAt +"&PaymentFrom=" + PaymentFrom+ "&isPaid=false&OnlinePaytmPaymentResponse=");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrder>>(content);
        }

        public async Task<ResponseObj<CustomerOrder>> CancelOrder(int CustomerOrderId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/CancelOrder?CustomerOrderId=" + CustomerOrderId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrder>>(content);
        }

        public async Task<ResponseObj<List<CustomerOrderDetailsModel>>> GetCustomerOrderListByCustomerId(int CustomerId)
        {
            // Every order for the customer comes back in a single list, and no paging parameters
            // are sent.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/GetCustomerOrderListByCustomerId?CustomerId=" + CustomerId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<CustomerOrderDetailsModel>>>(content);
        }

        public async Task<ResponseObj<List<Category>>> GetAllCategory()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Lookup/GetAllCategory");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<Category>>>(content);
        }

        public async Task<ResponseObj<OrderDetailsModel>> GetCustomerOrderByCustomerOrderId(int orderId)
        {
            var uri = url + "CustomerOrder/GetCustomerOrderByCustomerOrderId?CustomerOrderId=" + orderId;
            // Unlike the GetAsync calls elsewhere, GetStringAsync throws HttpRequestException on a
            // non-success status instead of handing over the error body for parsing.
            var content = await _Client.GetStringAsync(uri);
            return JsonConvert.DeserializeObject<ResponseObj<OrderDetailsModel>>(content);
        }


        public async Task<ResponseObj<VersionApp>> GetAppVersion(string platform)
        {
            // platform is sent as given, so the caller's spelling has to match what the server
            // expects.
            var uri = url + "Login/GetAppVersion?Platform=" + platform;
            HttpResponseMessage httpResponse = await _Client.GetAsync(uri);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<VersionApp>>(content);
        }


        public async Task<ResponseObj<CustomerAddressModel>> GetCustomerAddressByCustomerId(int CustomerId)
        {
            var uri = url + "CustomerOrder/GetCustomerAddressByCustomerId?CustomerId=" + CustomerId;
            HttpResponseMessage httpResponse = await _Client.GetAsync(uri);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerAddressModel>>(content);
        }


        public async Task<ResponseObj<string>> PayTMService(RequestDataToMyPytm obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage httpResponse = await _Client.PostAsync(url + "PYTM/PayTMService"+"  ", stringContent);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<string>>(content);
        }


        public async Task<ResponseObj<List<CouponLogs>>> GetCouponLogsByCustomerId(int CustomerId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/GetCouponLogsByCustomerId?CustomerId=" + CustomerId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<CouponLogs>>>(content);
        }

        public async Task<ResponseObj<CustomerWalletLogModel>> GetCustomerWalletLogs(int CustomerId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/GetCustomerWalletLogs?CustomerId=" + CustomerId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerWalletLogModel>>(content);
        }

        public async Task<ResponseObj<Customer>> CustomerDetails(int CustomerId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "CustomerOrder/CustomerDetails?CustomerId=" + CustomerId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<Customer>>(content);
        }

        public async Task<ResponseObj<OrderPriceModel>> GetPriceFromVendor(string PLat, string PLong, string DLat, string DLong)
        {
            // Coordinates travel as strings, so the caller's formatting decides the decimal
            // separator. This overload prices a route from the pickup point to the drop point.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetPriceFromVendor?PLat=" + PLat + "&PLong=" + PLong + "&DLat=" + DLat + "&DLong=" + DLong);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<OrderPriceModel>>(content);
        }

        public async Task<ResponseObj<OrderPriceModel>> GetPriceFromVendor(int VendorId, string DLat, string DLong)
        {
            // Same endpoint as the overload above, but the pickup side is identified by VendorId
            // rather than by coordinates.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetPriceFromVendor?VendorId=" + VendorId + "&DLat=" + DLat + "&DLong=" + DLong);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<OrderPriceModel>>(content);
        }



        public async Task<ResponseObj<CustomerOrderDetailsModel>> OrderMultipleDeliveryAdress(CustomerMultipleOrderModel obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
            // Posts one model that holds several delivery addresses and gets back a single
            // order-details reply.
            HttpResponseMessage httpResponse = await _Client.PostAsync(url + "CustomerOrder/OrderMultipleDeliveryAdress", stringContent);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<CustomerOrderDetailsModel>>(content);
        }

        public async Task<ResponseObj<List<Lookup_BuisnessTypes>>> GetBuisnessTypes()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetBuisnessTypes");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<Lookup_BuisnessTypes>>>(content);
        }

        public async Task<ResponseObj<List<Lookup_BuisnessTypes>>> GetAllBuisnessTypesByVendorRegistration()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetAllBuisnessTypesByVendorRegistration");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<Lookup_BuisnessTypes>>>(content);
        }

        public async Task<ResponseObj<List<VendorRegistration>>> GetVendorsByBusinessTypeId(int BusinessTypeId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetVendorsByBusinessTypeId?BusinessTypeId=" + BusinessTypeId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<VendorRegistration>>>(content);
        }

        public async Task<ResponseObj<List<VendorRegistration>>> GetAllVendors(string CustomerLat, string CustomerLong)
        {
            // Sends the customer's position, whereas GetAllActiveVendor asks with no location at
            // all.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetAllVendors?CustomerLat=" + CustomerLat + "&CustomerLong=" + CustomerLong);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<VendorRegistration>>>(content);
        }

        public async Task<ResponseObj<List<VendorRegistration>>> GetAllActiveVendor()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetAllActiveVendor");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<VendorRegistration>>>(content);
        }

        public async Task<ResponseObj<VendorDetailsModel>> GetVendorByVendorRegistrationId(int VendorRegistrationId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetVendorByVendorRegistrationId?VendorRegistrationId=" + VendorRegistrationId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<VendorDetailsModel>>(content);
        }

        public async Task<ResponseObj<List<ItemCategory>>> GetItemCategoryBy(int VendorRegistrationId)
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetItemCategoryBy?VendorRegistrationId=" + VendorRegistrationId);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<ItemCategory>>>(content);
        }

        public async Task<ResponseObj<List<ItemCategoryModel>>> GetAllItemCategoryList()
        {
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetAllItemCategoryList");
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<ItemCategoryModel>>>(content);
        }


        public async Task<ResponseObj<List<NearestVendorModel>>> GetNearestVendorList(string Lat, string Long)
        {
            // Lat and Long are sent as strings and go out exactly as the caller formatted them.
            HttpResponseMessage httpResponse = await _Client.GetAsync(url + "Vendor/GetNearestVendorList?Lat=" + Lat + "&Long=" + Long);
            var content = await httpResponse.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<ResponseObj<List<NearestVendorModel>>>(content);
        }

        public async Task<string> PushCrashReport(Exception exception)
        {
            // DeviceInfo and AppInfo come from Xamarin.Essentials and describe the running device
            // and app build.
            CrashReport crashReport = new CrashReport
            {
                OS = DeviceInfo.Platform.ToString(), // OS Name  == Android or iOS  Etc.
                DeviceLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, // language code
                DeviceName = DeviceInfo.Name, //Get device name
                DeviceModel = DeviceInfo.Model, // Get model of device
                OsVersion = DeviceInfo.VersionString, //Get current OS version
                AppVersion = AppInfo.VersionString, // Get current AppInfo version
                Screen = exception.StackTrace,
                Method = exception.StackTrace,
                ErrorMessage = exception.Message,
            };
            // Replaces the stack trace assigned to Method above with the name reported by
            // reflection.
            crashReport.Method = MethodBase.GetCurrentMethod().Name;
            // A missing key falls back to the string "null", so one comparison on the next line
            // covers both a missing entry and a stored value whose text is "null".
            Object objUserData = Application.Current.Properties.ContainsKey("UserData") ? Application.Current.Properties["UserData"] : "null";
            if (objUserData.ToString() != "null")
            {
                // The stored user data is expected to be Customer JSON. This parse is outside the
                // try, so malformed data throws out of PushCrashReport before anything is sent.
                Customer data = JsonConvert.DeserializeObject<Customer>(objUserData.ToString());
                // The mobile number identifies the user in the report. With no stored user, UserId
                // becomes the empty string.
                crashReport.UserId = data.MobileNo;
            }
            else
            {
                crashReport.UserId = string.Empty;
            }
            crashReport.StackError = exception.StackTrace;

            var model = new StringContent(JsonConvert.SerializeObject(crashReport), Encoding.UTF8, "application/json");
            try
            {
                // Any exception from sending is swallowed, and the reply is not read, so the
                // caller cannot tell whether the report arrived.
                await _Client.PostAsync(url+ "Lookup/CrashReportLogs", model); // Api call to store exception
            }
            catch (Exception)
            { }

            // The same message is returned whether or not the post succeeded, so callers can show
            // it directly.
            return "Something went wrong";
        }


        /// <summary>
        /// Reports the Plugin.Connectivity IsConnected flag as it stands at the moment of the call.
        /// CustomerLogin uses it only after a request has already failed.
        /// </summary>
        public bool InternetStatus()
        {
            //check internet Avilability  
            if (CrossConnectivity.Current.IsConnected == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


    }

}
