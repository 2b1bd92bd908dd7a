/*
 * Wraps a remote JSON service for accounts, devices, friends, groups, goals, measurements,
 * notifications and settings in synchronous methods on one object, usually reached through
 * Instance. Each public method creates its own HttpClient and builds a URL path or a JSON body by
 * string concatenation. Strings are usually quoted with JsonConvert.ToString and objects embedded
 * with JsonConvert.SerializeObject, and the method blocks on .Result for the reply. Most methods
 * then read the one reply property named after the operation plus Result. On a failure status most
 * call HandleErrorCenter, which raises ErrorHandeler only for 403, then return a sentinel or
 * throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static GalriVel.Filters;

namespace GalriVel
{
    /// <summary>
    /// No HttpClient is kept between calls, so instances hold no connection state. Each instance
    /// has its own endpoint and its own ErrorHandeler subscribers, while the static flags are
    /// shared by all of them.
    /// </summary>
    public class ServiceHandler
    {
        public static bool isSyncingTwoWeedData = false;
        public static bool isSyncingDayData = false;
        /// <summary>
        /// Backing field for the shared instance; it stays null until Instance is first read.
        /// </summary>
        private static ServiceHandler instance;
        /// <summary>
        /// Creates the shared instance on first access and returns that same object afterwards. The
        /// constructor is public, so other instances can still exist. A 403 notification reaches
        /// only the handlers attached to the instance that made the call, so subscribe on the
        /// object you actually call through.
        /// </summary>
        public static ServiceHandler Instance {
            get
            {
                if (instance == null)
                    instance = new ServiceHandler();
                return instance;
            }   
        }

        /// <summary>
        /// Every relative path below is resolved against this base; the environment variable
        /// PIVOTAL_SERVICE_URL, when set, replaces it. It must keep its trailing slash, or Uri
        /// resolution drops the last segment ("secure").
        /// </summary>
        public string endpoint = Environment.GetEnvironmentVariable("PIVOTAL_SERVICE_URL") ?? "https://api.service.example/PivotalService/PivotalService.svc/secure/";

        /// <summary>
        /// Static, so one value is seen by every instance. Login sets it true while its request
        /// runs and clears it on success, on a rejected login and in its catch.
        /// </summary>
        public static bool isLoggingIn = false;

        //Added for Global Erorr handelling
        public event EventHandler ErrorHandeler = (e, f) => { };

        /// <summary>
        /// Nothing to set up here. endpoint is filled by its field initialiser, which reads
        /// PIVOTAL_SERVICE_URL when the object is constructed, so changing that variable later does
        /// not affect an existing instance.
        /// </summary>
        public ServiceHandler()
        { }

        /// <summary>
        /// Raises ErrorHandeler with a null sender and empty EventArgs, and only when the status is
        /// exactly 403. Every other failure status passes through without notice, and the calling
        /// method's own branch decides the outcome. Callers run this before they return or throw,
        /// so subscribers have already finished on the calling thread by then.
        /// </summary>
        private void HandleErrorCenter(HttpResponseMessage response)
        {
            // Matches on the integer value. A 401 or 500 does not raise the event.
            if ((int)response.StatusCode == 403)
            {
                // The event starts with a no-op handler, so with no outside subscribers this call
                // still runs and does nothing visible.
                if (ErrorHandeler != null)
                {
                    ErrorHandeler(null, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Registers a new user together with a device and returns the LoginReturn the service
        /// sends under AppUserRegistrationResult. A non-success status returns null after
        /// HandleErrorCenter. Any exception becomes a new Exception with a connection message and
        /// the original as inner exception; this includes network failure, timeout, a missing
        /// result property or a parse error.
        /// </summary>
        public LoginReturn RegisterUserDevice(User newUser, CallerApps callerApp)
        {
            try
            {
                HttpClient client = new HttpClient();
                // Six hundred seconds is ten minutes. If the blocking wait below runs longer, the
                // request is cancelled and the resulting exception is wrapped by the catch.
                client.Timeout = System.TimeSpan.FromSeconds(600);

                // The user object is serialised whole, with its own property names, and then
                // spliced into the outer envelope below.
                string requestBody = JsonConvert.SerializeObject(newUser);

                // Builds the envelope by hand: pUser holds the serialised user and callerApp
                // carries the enum's integer value as a quoted JSON string. For an enum member
                // whose value is 2, the body ends with "callerApp" : "2"}.
                requestBody = "{ \"pUser\": " + requestBody + "," +
                                             "\"callerApp\" : \"" + ((int)callerApp).ToString() + "\"}";

                // Setting BaseAddress is what lets the post below pass a relative path such as
                // Users/registerWithDevice.
                client.BaseAddress = new Uri(endpoint);

                // Blocking on .Result turns the asynchronous post into a synchronous call, so a
                // network failure or timeout surfaces here and goes to the catch. The body is sent
                // as UTF-8 with the text/json media type.
                HttpResponseMessage resp = client.PostAsync("Users/registerWithDevice",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    // Parsing throws if the body is not a JSON object, and that error is wrapped
                    // by the catch.
                    JObject returnObject = JObject.Parse(jsonString);

                    // SelectToken returns null when the property is missing. The ToString call on
                    // the next line then throws into the catch instead of returning null.
                    JToken resultJson = returnObject.SelectToken("AppUserRegistrationResult");

                    // Re-serialises the selected token and deserialises it into LoginReturn, so
                    // only the fields of the inner object are mapped.
                    return JsonConvert.DeserializeObject<LoginReturn>(resultJson.ToString());
                }
                else {

                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    // Null marks a rejected request; on a 403, ErrorHandeler has already run by
                    // this point.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Every failure in the try surfaces with this connection message, whatever its
                // cause; the real cause is kept as InnerException.
                throw new Exception("User registration failed. Please check internet connection and try again!", ex);
            }
        }

        /// <summary>
        /// Sends a support message and reports only whether the service answered with a success
        /// status. The message carries a device code, bluetooth id, email, request type and free
        /// text, and the response body is never read. A failure status returns false without
        /// calling HandleErrorCenter, so a 403 here does not raise ErrorHandeler. Exceptions are
        /// wrapped with a fixed message.
        /// </summary>
        public bool SupportRequest(string deviceCode, string bluetooth, string email, int requestType, string content)
        {
            try
            {
                HttpClient client = new HttpClient();

                // JsonConvert.ToString quotes each string and escapes quotes, backslashes and
                // control characters, so free text with a line break still forms valid JSON; a
                // null string becomes the literal null. requestType is placed inside quotes, so 3
                // is sent as "3".
                string requestBody = "{ \"deviceCode\": " + JsonConvert.ToString(deviceCode) + "," +
                                         "\"bluetooth\" : " + JsonConvert.ToString(bluetooth) + "," +
                                         "\"email\" : " + JsonConvert.ToString(email) + "," +
                                         "\"content\" : " + JsonConvert.ToString(content) + "," +
                                         "\"requestType\" : \"" + requestType + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("Users/sendEmailSupport", new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                // Any 2xx status counts as success here.
                if (resp.IsSuccessStatusCode)
                {
                    client.Dispose();

                    return true;
                }
                else
                {
                    client.Dispose();

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Send support request failed!", ex);
            }
        }

        /// <summary>
        /// Fetches the signed-in user's data with a GET and returns it from GetUserDataResult, or
        /// null when the status is not a success. Any exception, including a missing result
        /// property, becomes "Unable to get user!" with the cause as inner exception.
        /// </summary>
        public User GetUser(string sessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The session id is appended to the path unencoded, so it must not contain
                // characters such as '/' or '?' that would change the URL. The full string is
                // passed to GetAsync, so no BaseAddress is set.
                string reqString = endpoint + "users/getData/" + sessionId;
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // A missing GetUserDataResult makes ToString on the next line throw, which the
                    // catch wraps.
                    JToken resultJson = returnObject.SelectToken("GetUserDataResult");

                    return JsonConvert.DeserializeObject<User>(resultJson.ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user!", ex);
            }
        }

        /// <summary>
        /// Logs in and returns the LoginReturn from UserLoginV2Result. A rejected login never
        /// returns null: it throws an Exception whose message is chosen from the response text. The
        /// catch rethrows with only that message, so callers can show ex.Message directly.
        /// isLoggingIn is true only while this method is running its request.
        /// </summary>
        public LoginReturn Login(Login login)
        {
            try
            {
                // Set before any work, so it is already true while the blocking post below waits;
                // each exit path resets it.
                isLoggingIn = true;

                HttpClient client = new HttpClient();

                string requestBody = JsonConvert.SerializeObject(login);

                // Nests the serialised Login object under pLoginData, giving a body of the form {
                // "pLoginData": {...}}.
                requestBody = "{ \"pLoginData\": " + requestBody + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("V2/Login",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                // Waits synchronously for the post started above; exceptions from the request are
                // raised here.
                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    JToken resultJson = returnObject.SelectToken("UserLoginV2Result");

                    LoginReturn loginReturn = JsonConvert.DeserializeObject<LoginReturn>(resultJson.ToString());

                    // Reset only after deserialisation succeeds; if parsing throws, the catch
                    // below resets it instead.
                    isLoggingIn = false;

                    return loginReturn;
                }
                else
                {
                    // The client is released before the error text is read from the response. The
                    // response content is held by resp, not by the client.
                    client.Dispose();
                    isLoggingIn = false;
                    // Reads the error body as plain text and searches it with case-sensitive
                    // ordinal substring matches.
                    string t = resp.Content.ReadAsStringAsync().Result;
                    // The checks run in order, so a body that mentions both an invalid email
                    // format and an unregistered email reports the format problem.
                    if (t.Contains("Invalid email format"))
                        throw new Exception("Invalid email format");

                    if (t.Contains("Specified email not registered"))
                        throw new Exception("The email you entered is not registered or invalid");

                    // Any other rejection, including a 500 or a 403, is reported as a wrong
                    // password. HandleErrorCenter is not called here, so a 403 does not raise
                    // ErrorHandeler.
                    throw new Exception("The password you entered is invalid");
                }
            }
            catch (Exception ex)
            {
                // Also reached by the three exceptions thrown just above, so the flag is cleared
                // twice on those paths, which is harmless.
                isLoggingIn = false;
                // Rebuilds the exception from its message only. The three messages above reach the
                // caller unchanged, while the stack trace and inner exceptions of network failures
                // are dropped.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sets a new password with a reset token and returns the LoginReturn from
        /// ResetPasswordResult, or null on a non-success status. Every field, callerApp included,
        /// is sent as a quoted JSON string. Any exception, whatever its cause, is rethrown with the
        /// invalid-password message and the original as inner exception.
        /// </summary>
        public LoginReturn ResetPassword(string email, string token, string newPassword, string callerApp, string deviceCode, string deviceType)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"email\": " + JsonConvert.ToString(email) + "," +
                                         "\"token\" : " + JsonConvert.ToString(token) + "," +
                                         "\"newPassword\" : " + JsonConvert.ToString(newPassword) + "," +
                                         "\"callerApp\" : " + JsonConvert.ToString(callerApp) + "," +
                                         "\"deviceCode\" : " + JsonConvert.ToString(deviceCode) + "," +
                                         "\"deviceType\" : " + JsonConvert.ToString(deviceType) + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("users/resetPassword",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // A missing ResetPasswordResult makes the ToString call below throw, which
                    // ends in the invalid-password exception.
                    JToken resultJson = returnObject.SelectToken("ResetPasswordResult");

                    return JsonConvert.DeserializeObject<LoginReturn>(resultJson.ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("The password you entered is invalid", ex);
            }
        }
        
        /// <summary>
        /// This method disposes the client on every path, through finally (as GetAlarmSetting does). It
        /// returns false on a non-success status or when the result is anything but the exact
        /// string "True".
        /// </summary>
        public bool ResetPasswordViaMail(string email, string platform)
        {
            // Declared outside the try so that the finally block can reach it; it stays null if
            // construction throws.
            HttpClient client = null;
            // Starts false, so every path that does not set it on a success returns false.
            bool returnBool = false;
            try
            {
                client = new HttpClient();

                string requestBody = "{ \"email\": " + JsonConvert.ToString(email) + "," +
                                         "\"platform\" : " + JsonConvert.ToString(platform) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/resetPasswordViaMail",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // Casting a JToken to string gives "True" for a JSON true and null for a
                    // missing property. A boolean reply and a string reply are therefore both
                    // handled, while a lowercase "true" string is not.
                    string responseValue = (string)returnObject.SelectToken("ResetPasswordViaMailResult");

                    if (responseValue == "True")
                        returnBool = true;

                    else
                        returnBool = false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to send request for password reset!", ex);
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }

            // Still false here when the status was not a success, including after a 403 has raised
            // ErrorHandeler.
            return returnBool;
        }

        /// <summary>
        /// Links a device to the session's user and returns the boolean from RegisterDeviceResult,
        /// or false on a non-success status. The serialised Device goes under pDevice and the
        /// session id is sent as a quoted string. Any exception is wrapped with a fixed message.
        /// </summary>
        public bool RegisterDevice(string sessionId, Device device)
        {
            try
            {
                HttpClient client = new HttpClient();

                string deviceJson = JsonConvert.SerializeObject(device);

                string requestBody = "{ \"pSessionId\": " + JsonConvert.ToString(sessionId) + ", " +
                                      "\"pDevice\" : " + deviceJson + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("devices/register",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The explicit bool conversion throws when the property is missing or holds a
                    // value that cannot convert to a boolean. The catch turns that into the
                    // wrapped exception rather than false.
                    return (bool)returnObject.SelectToken("RegisterDeviceResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to assign device to the user!", ex);
            }
        }

        /// <summary>
        /// Removes a device from the session's user by device code. The outcome comes from
        /// UnregisterDeviceResult, with the same false and exception paths as RegisterDevice.
        /// </summary>
        public bool UnRegisterDevice(string sessionId, string deviceCode)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\": " + JsonConvert.ToString(sessionId) + ", " +
                                      "\"pDeviceCode\" : " + JsonConvert.ToString(deviceCode) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("devices/unregister",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return (bool)returnObject.SelectToken("UnregisterDeviceResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to unregister the device for the user!", ex);
            }
        }

        /// <summary>
        /// Updates contact details and returns the integer from UpdateUserContactInfoResult. A
        /// non-success status returns -1 after HandleErrorCenter, so a 403 and every other failure
        /// both give -1. Exceptions are wrapped as "Updating profile failed!".
        /// </summary>
        public int UpdateUserContactInfo(string sessionId, ContactInfo contactInfo)
        {
            try
            {
                HttpClient client = new HttpClient();
                string userJson = JsonConvert.SerializeObject(contactInfo);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"pCinf\": " + userJson + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/updateContactInfo",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The int conversion throws when the property is missing or cannot be
                    // converted to an integer; that error lands in the catch.
                    return (int)returnObject.SelectToken("UpdateUserContactInfoResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return -1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Updating profile failed!", ex);
            }
        }

        /// <summary>
        /// Reads another user's profile by user id. Unlike GetUser, a non-success status throws
        /// instead of returning null. The catch wraps that exception and any other with a
        /// connection message, so on a failure status the caller sees "Service response error!" as
        /// the inner exception.
        /// </summary>
        public User GetProfileData(string sessionId, string userId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // Built by concatenating onto endpoint; both ids go into the path unencoded.
                string reqString = endpoint + "/users/getProfile/" + sessionId + "/" + userId;
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<User>(returnObject.SelectToken("GetProfileDataResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    throw new Exception("Service response error!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user. Please check internet connection and try again!", ex);
            }
        }

        /// <summary>
        /// Saves the user's profile and returns a code. Success gives the integer from
        /// UpdateProfileV2Result, a conflict gives 409, a forbidden reply gives 403, and any other
        /// failure status gives -1. A 409 returns before HandleErrorCenter runs, so only the 403
        /// path raises ErrorHandeler.
        /// </summary>
        public int UpdateProfile(string sessionId, User pUser)
        {
            try
            {
                HttpClient client = new HttpClient();
                string userJson = JsonConvert.SerializeObject(pUser);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"pUser\": " + userJson + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/updateProfile",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The request goes to users/updateProfile, but the reply is read from the
                    // property UpdateProfileV2Result.
                    return (int)returnObject.SelectToken("UpdateProfileV2Result");
                }
                else if ((int)resp.StatusCode == 409)
                {
                    return 409;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    // Checked after HandleErrorCenter, so subscribers have already run when 403
                    // reaches the caller.
                    if ((int)resp.StatusCode == 403)
                        return 403;
                }

                // Reached only from the failure branch when the status is neither 409 nor 403, for
                // example a 500.
                return -1;
            }
            catch (Exception ex)
            {
                throw new Exception("Updating profile failed!", ex);
            }
        }

        /// <summary>
        /// Deletes the account tied to the session. Success returns whether DeleteUserResult reads
        /// "True", and a 403 returns false after raising ErrorHandeler. Any other failure status
        /// throws. The catch wraps every exception as "Unable to deactivate!" with the cause
        /// inside.
        /// </summary>
        public bool DeleteUser(string sessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The only field is the quoted session id, for example { "pSessionId" : "abc"}.
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "}";


                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("Users/delete",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeleteUserResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed


                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;


                    }

                    client.Dispose();

                    // This message becomes the InnerException of the wrapper thrown from the catch
                    // below.
                    throw new Exception("It's not possible to remove user");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to deactivate!", ex);
            }
        }
        
        /// <summary>
        /// Asks the service whether an email address is already registered for the given caller
        /// app. Returns true only when EmailTakenResult reads "True". A non-success status throws
        /// without calling HandleErrorCenter, and every error is wrapped with a connection message.
        /// </summary>
        public bool IsEmailTaken(string email, CallerApps callerApp)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The email and the caller-app number form the last two path segments, unencoded.
                // An address containing '/' or '?' would therefore change the URL; caller app 1
                // gives a path ending in /1.
                string reqString = endpoint + "util/emailTaken/" + email + "/" + ((int)callerApp).ToString();
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("EmailTakenResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    client.Dispose();

                    // This inner message is kept as InnerException when the catch wraps it.
                    throw new Exception("Service response error!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check if the email is already taken. Please check internet connection and try again!", ex);
            }
        }

        /// <summary>
        /// Same check as IsEmailTaken, but for a username, reading UsernameTakenResult with the
        /// same failure handling.
        /// </summary>
        public bool IsUsernameTaken(string username, CallerApps callerApp)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The username goes into the path unencoded, next to the caller app's integer
                // value.
                string reqString = endpoint + "util/usernameTaken/" + username + "/" + ((int)callerApp).ToString();
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("UsernameTakenResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    client.Dispose();

                    throw new Exception("Service response error!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check if the username is already taken. Please check internet connection and try again!", ex);
            }
        }

        /// <summary>
        /// Uploads a profile picture as base64 text and returns the string from SetPictureResult.
        /// On failure it returns "403" for a forbidden reply and an empty string for anything else.
        /// HandleErrorCenter is not called, so ErrorHandeler is not raised here. A null picture
        /// makes Convert.ToBase64String throw, and the catch wraps that error.
        /// </summary>
        public string SetPicture(string sessionId, byte[] picture)
        {
            try
            {
                HttpClient client = new HttpClient();
                // 240 seconds gives room for a large base64 body on slow links. Most other calls use
                // the 100-second default.
                client.Timeout = System.TimeSpan.FromSeconds(240);

                // Base64 grows the payload by a third: every 3 bytes become 4 characters, so
                // 300,000 bytes are sent as 400,000 characters.
                string pictureBase64 = Convert.ToBase64String(picture);

                // Base64 uses only letters, digits, '+', '/' and '=', so the value can sit inside
                // quotes without JSON escaping.
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"pictureBytes\": \"" + pictureBase64 + "\"}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("Users/setProfilePicture",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // Casting to string gives null if SetPictureResult is missing, so a null
                    // return is possible even on success.
                    return (string)returnObject.SelectToken("SetPictureResult");
                }
                else
                {
                    client.Dispose();

                    // Returned as text because the result type is string; callers compare against
                    // "403" to detect the forbidden case.
                    if ((int)resp.StatusCode == 403)
                        return "403";

                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to upload profile picture", ex);
            }
        }
        
        /// <summary>
        /// Sends a friend request to the destination user and returns whether AddFriendResult reads
        /// "True". A 403 returns false after raising ErrorHandeler, and any other failure status
        /// throws "Failed to send friend request!".
        /// </summary>
        public bool AddFriend(string sessionId, string pDestinationUserId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // Both ids are sent as quoted JSON strings, under pSessionId and pUserId.
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pDestinationUserId) + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("friends/add",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("AddFriendResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to send friend request!");
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, so the text thrown above reaches the caller as is; the
                // original exception and its inner exceptions are not attached.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Removes a friendship. The body, result handling and error paths match AddFriend, using
        /// RemoveFriendResult and the message "Failed to unfriend!".
        /// </summary>
        public bool RemoveFriend(string sessionId, string pDestinationUserId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pDestinationUserId) + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("friends/unfriend",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("RemoveFriendResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed


                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;


                    }

                    client.Dispose();

                    throw new Exception("Failed to unfriend!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Accepts a friend request from pUserId and returns whether AcceptFriendResult reads
        /// "True". The optional notification id is sent as pNotid. When it is left null,
        /// JsonConvert.ToString writes the JSON literal null, so the field is present but empty.
        /// The 403 and error paths follow AddFriend.
        /// </summary>
        public bool AcceptFriend(string sessionId, string pUserId, string notificationId = null)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pUserId) + "," +
                                          " \"pNotid\" : " + JsonConvert.ToString(notificationId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("friends/accept",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("AcceptFriendResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed


                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;


                    }

                    client.Dispose();

                    throw new Exception("Failed to accept friend request!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Declines a friend request; the body, including the nullable pNotid, and the control flow
        /// match AcceptFriend, reading DeclineFriendResult.
        /// </summary>
        public bool DeclineFriend(string sessionId, string pUserId, string notificationId = null)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pUserId) + "," +
                                          " \"pNotid\" : " + JsonConvert.ToString(notificationId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("friends/decline",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeclineFriendResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to decline friend request!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the session user's friends, deserialised from GetFriendsResult. Every failure
        /// status throws after HandleErrorCenter, 403 included, and the catch rethrows with only
        /// the message.
        /// </summary>
        public List<MiniUser> GetFriends(string sessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/getFriends",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<MiniUser>>(returnObject.SelectToken("GetFriendsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to retrieve friends list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Creates a group from the serialised Population and returns its new id, parsed from
        /// RegisterPopulationResult. A 409 returns 409 without raising ErrorHandeler, and a 403
        /// returns 403 after raising it. Other failure statuses throw "Register group operation
        /// failed!".
        /// </summary>
        public int RegisterGroup(string pSessionId, Population group)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(group);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "," +
                                      " \"pGroup\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/register",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The result is read as text, so a JSON number such as 57 becomes "57" before
                    // it is parsed.
                    string groupId = (string)returnObject.SelectToken("RegisterPopulationResult");

                    // Int32.Parse throws on a null, empty or non-numeric result; the catch then
                    // rethrows with only the parse message.
                    return Int32.Parse(groupId);
                }
                else if ((int)resp.StatusCode == 409)
                {
                    return 409;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        // This returns before the client is disposed.
                        return 403;
                    }

                    client.Dispose();

                    // Reached for any failure status other than 409 and 403.
                    throw new Exception("Register group operation failed!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Updates a group and returns the integer from UpdatePopulationResult, or 409 on a
        /// conflict. Other failure statuses, 403 included, throw "Service error". The catch wraps
        /// that error with a connection message and keeps the cause.
        /// </summary>
        public int UpdatePopulation(string sessionId, Population population)
        {
            try
            {
                HttpClient client = new HttpClient();
                string userJson = JsonConvert.SerializeObject(population);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                         "\"pGroup\": " + userJson + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/update",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The int conversion throws on a missing or non-numeric result, which is then
                    // wrapped by the catch.
                    return (int)returnObject.SelectToken("UpdatePopulationResult");
                }
                else if ((int)resp.StatusCode == 409)
                {
                    return 409;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    throw new Exception("Service error");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Updating group failed! Please check internet connection and try again!", ex);
            }
        }

        /// <summary>
        /// Adds pUserId to pGroupId; all three values go out as quoted JSON strings. Returns true
        /// only when JoinGroupResult reads "True", and false on a 403. Other failure statuses
        /// throw.
        /// </summary>
        public bool JoinGroup(string sessionId, string pUserId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pUserId) + "," +
                                          " \"pGroupId\": " + JsonConvert.ToString(pGroupId) + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/join",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("JoinGroupResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to join group!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a group by id. The result, 403 and exception handling match JoinGroup, reading
        /// DeletePopulationResult.
        /// </summary>
        public bool DeletePopulation(string sessionId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupId\": " + JsonConvert.ToString(pGroupId) + " }";


                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/delete",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeletePopulationResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to delete group!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Removes a member from a group. The body fields and control flow match JoinGroup, reading
        /// RemoveMemberResult.
        /// </summary>
        public bool RemoveMember(string sessionId, string pUserId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pUserId\": " + JsonConvert.ToString(pUserId) + "," +
                                          " \"pGroupId\": " + JsonConvert.ToString(pGroupId) + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/removeMember",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("RemoveMemberResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to remove group member!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Removes the session user from a group and returns whether LeaveGroupResult reads "True".
        /// A 403 returns false, and other failure statuses throw.
        /// </summary>
        public bool LeaveGroup(string sessionId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // pGroupId is written without quotes, so the caller must pass text that is valid
                // JSON on its own. 42 is sent as a number, while text such as abc would make the
                // body unparseable.
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupId\": " + pGroupId + " }";


                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/leave",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("LeaveGroupResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to leave group!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Fetches per-member statistics for a group from GetPopulationMembersAvgScoredResult. A
        /// 403 returns null after raising ErrorHandeler, and other failure statuses throw. Callers
        /// must therefore handle both a null result and exceptions.
        /// </summary>
        public List<UserGoalMiniStat> GetPopulationMembersAvgScored(string sessionId, string groupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupId\": " + JsonConvert.ToString(groupId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("statistics/groups/members/avg",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<UserGoalMiniStat>>(returnObject.SelectToken("GetPopulationMembersAvgScoredResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        return null;
                    }

                    client.Dispose();

                    throw new Exception("Failed to retrieve group memebers list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Fetches every goal entry of a group for the given fetch date, read from
        /// GetPopulationsAllGoalDataResult. A 403 returns null; other failure statuses throw.
        /// </summary>
        public List<GoalDisplay> GetPopulationAllGoalData(string sessionId, string groupId, string fetchDate)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The group id travels as pPopId, and fetchDate as a quoted string. fetchDate is
                // passed through untouched, so its format must be what the service expects.
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pPopId\": " + JsonConvert.ToString(groupId) + ", \"fetchDate\": " + JsonConvert.ToString(fetchDate) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/getAllGoalData",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    // The result property is named with Populations in the plural, unlike the
                    // method name.
                    return JsonConvert.DeserializeObject<List<GoalDisplay>>(returnObject.SelectToken("GetPopulationsAllGoalDataResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        return null;
                    }

                    client.Dispose();

                    throw new Exception("Failed to retrieve groups goals list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the goal settings of a group from GetPopulationsGoalSettingsResult. Every
        /// failure status throws, 403 included.
        /// </summary>
        public List<GoalSettings> GetPopulationsGoalSettings(string sessionId, string groupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pPopId\": " + JsonConvert.ToString(groupId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/getGoalSettings",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<GoalSettings>>(returnObject.SelectToken("GetPopulationsGoalSettingsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to retrieve groups goals list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the groups the session user has joined, posting to users/getMyJoined and reading
        /// GetMyGroupsResult. Every failure status throws.
        /// </summary>
        public List<MiniGroup> GetMyGroups(string sessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/getMyJoined",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<MiniGroup>>(returnObject.SelectToken("GetMyGroupsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to retrieve groups list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads one group by id with a GET and returns the Population from
        /// GetPopulationDataResult, or null on any failure status.
        /// </summary>
        public Population GetPopulationData(string sessionId, string groupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // Both ids are appended to the path unencoded.
                string reqString = endpoint + "groups/getGroup/" + sessionId + "/" + groupId;
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    JToken resultJson = returnObject.SelectToken("GetPopulationDataResult");

                    return JsonConvert.DeserializeObject<Population>(resultJson.ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    return null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request or from parsing are wrapped here, with the cause
                // kept as InnerException.
                throw new Exception("Unable to get user!", ex);
            }
        }

        /// <summary>
        /// Searches groups using the serialised GroupFilter under pGroupFilter and returns the
        /// matches from SearchGroupsResult. Failures throw with only the message kept.
        /// </summary>
        public List<MiniGroup> SearchGroups(string sessionId, GroupFilter groupFilter)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(groupFilter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupFilter\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/filtered",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<MiniGroup>>(returnObject.SelectToken("SearchGroupsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to retrieve groups list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Posts a message to a group board and returns the created post from
        /// PostBoardMessageResult. Failures throw with only the message kept.
        /// </summary>
        public BoardPost PostBoardMessage(string sessionId, BoardMsg msg)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(msg);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"pMsg\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/postMessage",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<BoardPost>(returnObject.SelectToken("PostBoardMessageResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to post board message!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a board message and reports the outcome only as a bool. False covers "not
        /// deleted", any failure status, a 403 and any exception alike, so this method does not
        /// throw.
        /// </summary>
        public bool DeleteBoardMessage(string sessionId, long msgId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The numeric id is sent as a quoted string, so 12345 goes out as "12345".
                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pMsgId\" : \"" + msgId + "\" }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/deleteMessage",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeleteBoardMessageResult");

                    return responseValue == "True" ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception)
            {
                // Every exception, including network errors and a missing result property, is
                // swallowed and reported as false.
                return false;
            }
        }

        /// <summary>
        /// Returns the board posts matching the serialised BoardMsgFilter, from
        /// SearchBoardMessagesResult. Failures throw.
        /// </summary>
        public List<BoardPost> SearchBoardMessages(string sessionId, BoardMsgFilter msgFilter)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(msgFilter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pMsgFilter\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/getMessages",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<BoardPost>>(returnObject.SelectToken("SearchBoardMessagesResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to get board message!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Creates a goal and returns the GoalSettings read from RegisterGoalResult through
        /// GetReturnObjectFromResponse. Any failure status throws after HandleErrorCenter, 403
        /// included.
        /// </summary>
        public GoalSettings RegisterGoal(string pSessionId, Goal pGoal)
        {
            try
            {
                HttpClient client = new HttpClient();

                string goalJsonString = JsonConvert.SerializeObject(pGoal);

                // The newline and tabs between the two members are JSON whitespace and do not
                // change what the service parses.
                string requestBody = "{\"pSessionId\" : " + JsonConvert.ToString(pSessionId) + ", \n\t\t\t\t\t\"pGoal\" : " + goalJsonString + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/register",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    // A missing RegisterGoalResult makes the helper return null, and this ToString
                    // call then throws into the catch.
                    string resultJsonString = GetReturnObjectFromResponse(resp, "RegisterGoalResult").ToString();

                    return JsonConvert.DeserializeObject<GoalSettings>(resultJsonString);
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Registering goal failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a goal and returns true only when DeleteGoalResult reads "True". A 403 returns
        /// false. Other failure statuses throw, and the catch keeps the original as inner
        /// exception.
        /// </summary>
        public bool DeleteGoal(string sessionId, long goalId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // goalId is quoted, so 7 goes out as "7"; UpdateWeightGoalValue sends its goal id
                // unquoted.
                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(sessionId) + ", \"pGoalId\":\"" + goalId.ToString() + "\"}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/delete",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string responseValue = (string)GetReturnObjectFromResponse(resp, "DeleteGoalResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    HandleErrorCenter(resp);
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();
                        return false;
                    }
                    client.Dispose();

                    throw new Exception("Updating goal value failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the goal overview for a user from GetGoalsOverviewForUserResult. A 403 returns
        /// null after ErrorHandeler runs. Other failure statuses throw, with the original kept as
        /// inner exception.
        /// </summary>
        public GoalOverview GetGoalsOverviewForUser(string sessionId, string userId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(sessionId) + ", \"pUserId\":" + JsonConvert.ToString(userId) + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/forUser",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    JToken resultJson = returnObject.SelectToken("GetGoalsOverviewForUserResult");

                    return JsonConvert.DeserializeObject<GoalOverview>(resultJson.ToString());
                }
                else
                {
                    HandleErrorCenter(resp);
                    if ((int)resp.StatusCode == 403)
                    {

                        return null;
                    }
                    client.Dispose();

                    throw new Exception("Failed to get goals overview for user.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets a weight goal's target in both unit systems, plus the tracking start. Returns
        /// whether UpdateWeightGoalValueResult reads "True"; a 403 gives false and other failure
        /// statuses throw.
        /// </summary>
        public bool UpdateWeightGoalValue(string pSessionId, long goalId, string valueImperial, string valueMetric, string goalTrackingStart)
        {
            try
            {
                HttpClient client = new HttpClient();

                // goalId is written as a bare JSON number. The two values and the start are quoted
                // strings passed through unchanged, so their formats come from the caller.
                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"goalId\":" + goalId.ToString() + ", \"valueImperial\": " + JsonConvert.ToString(valueImperial) + ", \"valueMetric\": " + JsonConvert.ToString(valueMetric) + ", \"goalTrackingStart\": " + JsonConvert.ToString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/updateTargetWeight",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string responseValue = (string)GetReturnObjectFromResponse(resp, "UpdateWeightGoalValueResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    HandleErrorCenter(resp);
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();
                        return false;
                    }
                    client.Dispose();
                    throw new Exception("Updating goal value failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets one value for every day of the goal defaults identified by gid. The body has the
        /// same shape as in UpdateWeightGoalValue, with goalDefaultsId in place of goalId; the
        /// result is read from UpdateGoalValueAllDaysResult.
        /// </summary>
        public bool UpdateGoalValueAllDays(string pSessionId, int gid, string valueImperial, string valueMetric, string goalTrackingStart)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"goalDefaultsId\":" + gid.ToString() + ", \"valueImperial\": " + JsonConvert.ToString(valueImperial) + ", \"valueMetric\": " + JsonConvert.ToString(valueMetric) + ", \"goalTrackingStart\": " + JsonConvert.ToString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/updateAll",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string responseValue = (string)GetReturnObjectFromResponse(resp, "UpdateGoalValueAllDaysResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    HandleErrorCenter(resp);
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();
                        return false;
                    }
                    client.Dispose();

                    throw new Exception("Updating goal value failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets a separate value for each day. Each list is serialised to a JSON array of strings,
        /// so a list of "10" and "12" becomes a two-element array. Result and failure handling
        /// match UpdateGoalValueAllDays.
        /// </summary>
        public bool UpdateGoalValuePerDay(string pSessionId, int goalDefaultsId, List<string> valueImperial, List<string> valueMetric, string goalTrackingStart)
        {
            try
            {
                HttpClient client = new HttpClient();

                string imperialString = JsonConvert.SerializeObject(valueImperial);
                string metricString = JsonConvert.SerializeObject(valueMetric);
                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"goalDefaultsId\":" + goalDefaultsId.ToString() + ", \"valueImperial\": " + imperialString + ", \"valueMetric\": " + metricString + ", \"goalTrackingStart\": " + JsonConvert.ToString(goalTrackingStart) + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("goals/updatePerDay",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string responseValue = (string)GetReturnObjectFromResponse(resp, "UpdateGoalValuePerDayResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    HandleErrorCenter(resp);
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();
                        return false;
                    }
                    client.Dispose();
                    throw new Exception("Updating goal values failed.");
                }
            }
            catch (Exception ex)
            {
                // Passes on the caught exception's own inner exception, not the exception itself.
                // For the failure thrown above, which has no inner exception, the rethrown
                // exception therefore has none.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Uploads a batch of measurements and returns true on any success status without reading
        /// the body. A 403 returns false. Other failure statuses throw, and the catch rethrows with
        /// only the message.
        /// </summary>
        public bool RegisterMultipleMeasurements(string pSessionId, List<Measurement> pMeasurements)
        {
            try
            {
                HttpClient client = new HttpClient();
                // Six hundred seconds, the same limit as in RegisterUserDevice; a longer wait is
                // cancelled and lands in the catch.
                client.Timeout = System.TimeSpan.FromSeconds(600);

                string jsonObj = JsonConvert.SerializeObject(pMeasurements);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "," +
                                      " \"pMeasurements\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("measurements/registerMultiple",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    client.Dispose();

                    return true;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Uploading measurements failed!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Sends the client's last sync dates and returns the measurements the service reports as
        /// changed, from CheckAndReturnIfAnyMeasurementsChangeResult. Any failure status or
        /// exception yields an empty list. An empty result therefore looks the same whether nothing
        /// changed or the call failed.
        /// </summary>
        public List<Measurement> GetMeasurementsLastSynceDateFromDate(string sessionId, List<SyncDate> filter)
        {
            HttpClient client = null;

            try
            {
                client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(filter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"listLastSynDates\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("measurements/checkAndReturnIfAnyMeasurementsChange",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string resultjsonString = returnObject.SelectToken("CheckAndReturnIfAnyMeasurementsChangeResult").ToString();

                    return JsonConvert.DeserializeObject<List<Measurement>>(resultjsonString);
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    return new List<Measurement>();
                }
            }
            catch (Exception)
            {
                // Every exception is swallowed here, so this method does not throw.
                return new List<Measurement>();
            }
        }

        /// <summary>
        /// Returns the measurements matching the serialised MeasurementsFilter, from
        /// GetFilteredMeasurementsResult. Any failure status throws "Getting measurements failed!",
        /// and only the message is rethrown.
        /// </summary>
        public List<Measurement> GetFilteredMeasurements(string sessionId, MeasurementsFilter filter)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(filter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                      " \"pMeasureFilter\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("measurements/filtered",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string resultjsonString = returnObject.SelectToken("GetFilteredMeasurementsResult").ToString();

                    return JsonConvert.DeserializeObject<List<Measurement>>(resultjsonString);
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Getting measurements failed!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Searches user profiles with the serialised ProfileFilter under pPfilter and returns the
        /// matches from SearchProfilesResult. Failures throw with only the message kept.
        /// </summary>
        public List<MiniUser> SearchProfiles(string sessionId, ProfileFilter profileFilter)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(profileFilter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pPfilter\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/filtered",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<MiniUser>>(returnObject.SelectToken("SearchProfilesResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Failed to retrieve friends list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Returns the notifications matching the serialised filter, from
        /// GetFilteredNotificationsResult. Failures throw with only the message kept.
        /// </summary>
        public List<Notification> GetFilteredNotifications(string pSessionId, NotificationsFilter pFilter)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(pFilter);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "," +
                                          " \"pFilter\": " + jsonObj + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("notifications/filtered",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<Notification>>(returnObject.SelectToken("GetFilteredNotificationsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed

                    client.Dispose();

                    throw new Exception("Failed to retrieve notifications list!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the inbox from GetInboxNotificationsResult. A failure status or any exception
        /// gives null, so this method does not throw.
        /// </summary>
        public List<NotificationMessage> GetInboxMessages(string pSessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{\"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("inbox/all",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return JsonConvert.DeserializeObject<List<NotificationMessage>>(returnObject.SelectToken("GetInboxNotificationsResult").ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes one notification and returns true only when DeleteNotificationResult reads
        /// "True". pNotId is inserted unquoted, so it must be valid JSON on its own, such as
        /// digits. A 403 gives false; other failure statuses throw.
        /// </summary>
        public bool DeleteNotification(string pSessionId, string pNotId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "," +
                                          " \"pNotId\": " + pNotId + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("notifications/delete",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeleteNotificationResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to delete notification!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Invites several users to a group at once and returns one bool per entry of
        /// InviteUsersResult, in the order the service returns them. Any failure status throws
        /// after HandleErrorCenter.
        /// </summary>
        public List<bool> InviteUsers(string pSessionId, List<string> pUserIds, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();
                string userIdsString = JsonConvert.SerializeObject(pUserIds);

                // The user ids become a JSON array of strings. pGroupId is inserted unquoted and
                // must be valid JSON on its own.
                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"pUserIds\":" + userIdsString + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/inviteMultiple",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);
                    List<string> results = JsonConvert.DeserializeObject<List<string>>(returnObject.SelectToken("InviteUsersResult").ToString());

                    // Each string maps to true only when it is exactly "True": "True", "False",
                    // "true" becomes true, false, false.
                    return results.Select(item => (item == "True") ? true : false).ToList();
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Invite users operation failed.");
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the caught exception's inner exception, which is null for the
                // failure thrown above.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Confirms pUserId's membership of pGroupId and returns the string in
        /// ConfirmMembershipResult. Both ids are inserted unquoted and must be valid JSON on their
        /// own. Any failure status throws.
        /// </summary>
        public string ConfirmMembership(string pSessionId, string pUserId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"pUserId\":" + pUserId + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/confirmMembership",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    // Casting the helper's token to string gives null when the property is
                    // missing, so a null return is possible on success.
                    return (string)GetReturnObjectFromResponse(resp, "ConfirmMembershipResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Confirming membership failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Rejects a membership request. The body and handling mirror ConfirmMembership, reading
        /// DeclineMembershipResult.
        /// </summary>
        public string DeclineMembership(string pSessionId, string pUserId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"pUserId\":" + pUserId + ", \"pGroupId\": " + pGroupId + "}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/declineMembership",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    return (string)GetReturnObjectFromResponse(resp, "DeclineMembershipResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    client.Dispose();

                    throw new Exception("Declining membership failed.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Accepts a group invitation for the session user; pGroupId is inserted unquoted. Returns
        /// true only when AcceptInvitationResult reads "True", false on a 403, and throws on other
        /// failure statuses.
        /// </summary>
        public bool AcceptInvitation(string sessionId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupId\": " + pGroupId + " }";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/acceptInvitation", new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("AcceptInvitationResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to accept group invitation!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Declines a group invitation. The body and control flow mirror AcceptInvitation, reading
        /// DeclineInvitationResult.
        /// </summary>
        public bool DeclineInvitation(string sessionId, string pGroupId)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"pGroupId\": " + pGroupId + " }";


                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/declineInvitation", new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeclineInvitationResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    throw new Exception("Failed to decline group invitation!");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Uploads a group picture as base64 and returns the string from
        /// SetPopulationPictureResult, or null on any failure status. pGroupId is an int, so it
        /// goes in as a bare number. Exceptions, including one from a null picture, are wrapped
        /// with the cause inside.
        /// </summary>
        public string SetPopulationPicture(string pSessionId, int pGroupId, byte[] picture)
        {
            try
            {
                HttpClient client = new HttpClient();

                string pictureBase64 = Convert.ToBase64String(picture);

                // Base64 text needs no JSON escaping, so the picture string is placed between
                // plain quotes.
                string requestBody = "{\"pSessionId\": " + JsonConvert.ToString(pSessionId) + ", \"pGroupId\":" + pGroupId + ", \"pictureBytes\": \"" + pictureBase64 + "\"}";

                client.BaseAddress = new Uri(endpoint);

                var message = client.PostAsync("groups/setPicture",
                    new StringContent(requestBody, Encoding.UTF8, "text/json"));

                HttpResponseMessage resp = message.Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    return (string)returnObject.SelectToken("SetPopulationPictureResult");
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    client.Dispose();

                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to upload team picture", ex);
            }
        }

        /// <summary>
        /// Flips the session user's notification setting for one group and returns whether
        /// ToggleReceiveNotificationsResult reads "True". Every failure status gives false, 403
        /// included; only exceptions are rethrown. pGid is inserted unquoted.
        /// </summary>
        public bool ToggleReceiveNotifications(string pSessionId, string pGid)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(pSessionId) + "," +
                                      " \"pGid\": " + pGid + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("groups/toggleReceiveNotifications",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("ToggleReceiveNotificationsResult");

                    return (responseValue == "True") ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Couldn't change notification settings.", ex);
            }
        }

        #region Helper private methods
        /// <summary>
        /// Shared by several methods to read the body, parse it as a JSON object and return the
        /// property named returnParamName, or null when it is absent. It blocks on the content read
        /// just as its callers do, and throws on a body that is not a JSON object.
        /// </summary>
        private JToken GetReturnObjectFromResponse(HttpResponseMessage hResp, string returnParamName)
        {
            string dataString = hResp.Content.ReadAsStringAsync().Result;

            string jsonString = dataString.ToString();

            JObject returnObject = JObject.Parse(jsonString);

            return returnObject.SelectToken(returnParamName);
        }
        #endregion

        /// <summary>
        /// Reads the alarm setting for a device with a GET and returns it from
        /// GetAlarmSettingResult, or null on any failure status. Both ids go into the path
        /// unencoded.
        /// </summary>
        public Alarm GetAlarmSetting(string sessionId, string deviceId)
        {
            HttpClient client = null;

            // Starts null, and only a success response replaces it.
            Alarm alarmSetting = null;

            try
            {
                client = new HttpClient();

                string reqString = endpoint + "users/getAlarmSetting/" + sessionId + "/" + deviceId;
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    JToken resultJson = returnObject.SelectToken("GetAlarmSettingResult");

                    alarmSetting = JsonConvert.DeserializeObject<Alarm>(resultJson.ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);
                }

                // Runs for every response. On a 403 the value is already null, because the success
                // branch was skipped, so the result stays null after ErrorHandeler has run.
                if ((int)resp.StatusCode == 403)
                {
                    alarmSetting = null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get alarm setting!", ex);
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }

            // Null here means a failure status.
            return alarmSetting;

        }

        /// <summary>
        /// Saves an alarm setting, serialised under alarmSetting, and returns true on any success
        /// status without reading the body. Every failure status gives false, and exceptions are
        /// rethrown with only their message.
        /// </summary>
        public bool SaveAlarmSetting(string pSessionId, Alarm alarm)
        {
            try
            {
                HttpClient client = new HttpClient();

                string alarmString = JsonConvert.SerializeObject(alarm);

                string requestBody = "{\"pSessionId\" : " + JsonConvert.ToString(pSessionId) + ", \n\t\t\t\t\t\"alarmSetting\" : " + alarmString + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/saveAlarmSetting",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    // Always true inside this branch.
                    return resp.IsSuccessStatusCode;

                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);


                    //Proceed

                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();



                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Asks the service to replace the user's band with the given device code. Returns true on
        /// any success status and false on any failure status or exception, so it does not throw.
        /// </summary>
        public bool ReplaceMyBand(string sessionId, string deviceCode)
        {
            try
            {
                HttpClient client = new HttpClient();

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"deviceCode\": " + JsonConvert.ToString(deviceCode) + " }";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("users/replaceBand",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes hydration measurements, sent as a JSON array under listHydrations, and returns
        /// whether DeleteHydrationResult reads "True". Failure statuses give false. Any exception
        /// is replaced by a fixed message with no inner exception.
        /// </summary>
        public bool DeleteHydrations(string sessionId, List<Measurement> measurements)
        {
            try
            {
                HttpClient client = new HttpClient();

                string jsonObj = JsonConvert.SerializeObject(measurements);

                string requestBody = "{ \"pSessionId\" : " + JsonConvert.ToString(sessionId) + "," +
                                          " \"listHydrations\": " + jsonObj + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("measurements/deleteHydration",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    string responseValue = (string)returnObject.SelectToken("DeleteHydrationResult");

                    return responseValue == "True" ? true : false;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception)
            {
                throw new Exception("It's not possible to delete measurements");
            }
        }

        /// <summary>
        /// Saves notification preferences under notificationSetting without reading the reply body.
        /// Returns true on a success status and false on a failure status or any exception.
        /// </summary>
        public bool SaveNotificationsSetting(string pSessionId, NotificationSetting notificationSetting)
        {
            try
            {
                HttpClient client = new HttpClient();

                string notificationSettingString = JsonConvert.SerializeObject(notificationSetting);

                string requestBody = "{\"pSessionId\" : " + JsonConvert.ToString(pSessionId) + ", \n\t\t\t\t\t\"notificationSetting\" : " + notificationSettingString + "}";

                client.BaseAddress = new Uri(endpoint);

                HttpResponseMessage resp = client.PostAsync("notifications/saveNotificationSetting",
                    new StringContent(requestBody, Encoding.UTF8, "text/json")).Result;

                if (resp.IsSuccessStatusCode)
                {
                    return resp.IsSuccessStatusCode;
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    //Proceed
                    if ((int)resp.StatusCode == 403)
                    {
                        client.Dispose();

                        return false;
                    }

                    client.Dispose();

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads notification preferences with a GET and returns them from
        /// GetNotificationSettingResult. Any failure status gives null, 403 included after
        /// ErrorHandeler runs. Exceptions are wrapped with the cause inside.
        /// </summary>
        public NotificationSetting GetNotificationsSetting(string sessionId)
        {
            try
            {
                HttpClient client = new HttpClient();

                // The session id is appended to the path unencoded.
                string reqString = endpoint + "notifications/getNotificationSetting/" + sessionId;
                HttpResponseMessage resp = client.GetAsync(reqString).Result;

                if (resp.IsSuccessStatusCode)
                {
                    string dataString = resp.Content.ReadAsStringAsync().Result;

                    string jsonString = dataString.ToString();

                    JObject returnObject = JObject.Parse(jsonString);

                    JToken resultJson = returnObject.SelectToken("GetNotificationSettingResult");

                    return JsonConvert.DeserializeObject<NotificationSetting>(resultJson.ToString());
                }
                else
                {
                    //Handle Error Code
                    HandleErrorCenter(resp);

                    if ((int)resp.StatusCode == 403)
                    {
                        return null;
                    }
                    client.Dispose();

                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get notifications setting!", ex);
            }
        }    
    }
}
