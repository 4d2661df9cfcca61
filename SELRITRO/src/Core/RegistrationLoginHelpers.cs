using System;
using System.Timers;
using SELRITRO.Core.Models;
using Encoding = System.Text.Encoding;

namespace SELRITRO.Core
{
    /// <summary>
    /// This class offers methods for the Login and Registration views to use.
    /// There are delegate events insatead of instances of the actual form to reduce the number of dependencies.
    /// </summary>
    public class RegistrationLoginHelpers
    {
        private Services _services;
        private string _invalidCredentialsErrorMessage = "Invalid Email and Password combination.";

        public event EventHandler OfflineEventHandler;
        public event EventHandler<User> ShowLoginHandler;
        public event EventHandler<User> ShowMainScreenHandler;
        public event EventHandler<string> ShowErrorMessageHandler;

        #region Properties

        public Services Services
        {
            set { _services = value; }
        }

        public string InvalidCredentialsErrorMessage
        {
            get { return _invalidCredentialsErrorMessage; }
            set { _invalidCredentialsErrorMessage = value; }
        }

        #endregion

        #region Constructor

        public RegistrationLoginHelpers()
        {
        }

        public RegistrationLoginHelpers(Services services)
        {
            _services = services;
        }

        public RegistrationLoginHelpers(Services services, string invalidCredentialsErrorMessage)
        {
            _services = services;
            _invalidCredentialsErrorMessage = invalidCredentialsErrorMessage;
        }

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// The method checks the connection and the stored user and then
        /// navigates to the Main Screen, the Login form or the off-line notice.
        /// </summary>
        public void StartUp()
        {
            StartUp(null);
        }

        /// <summary>
        /// The method checks the connection and the stored user and then
        /// navigates to the Main Screen, the Login form or the off-line notice.
        /// </summary>
        public async void StartUp(int? userId)   
        {
            // Missing handlers are rejected before any work starts. Because the method is async
            // void, the exception is not returned to the caller as a Task but is raised on the
            // calling context.
            if (OfflineEventHandler == null)
            {
                throw new ArgumentNullException("OfflineEventHandler", "The off-line event handler cannot be null.");
            }
            if (ShowLoginHandler == null)
            {
                throw new ArgumentNullException("ShowLoginHandler", "The login event handler cannot be null.");
            }
            if (ShowMainScreenHandler == null)
            {
                throw new ArgumentNullException("ShowMainScreenHandler", "The main screen event handler cannot be null.");
            }

            User user = null;

            // Fallback timer: if the checks below have not finished within 60 seconds (60000 ms),
            // the off-line notice is shown. Every branch below must stop it before navigating, or
            // the user is sent to the off-line notice a second time after reaching another screen.
            var offlineTime = new System.Timers.Timer(60000);
            // The handler stops the timer first so that the notice is raised only once, even
            // though a System.Timers.Timer repeats by default.
            offlineTime.Elapsed += (sender, e) =>
            {
                offlineTime.Stop();
                OnOfflineEventHandler();
            };
            offlineTime.Enabled = true;
            offlineTime.Start();

            // The off-line branch never reads the stored user, so the off-line notice does not
            // depend on any account state.
            if (await _services.IsAppOnline())
            {
                user = await _services.GetUser();
                //If user is not found, create new one
                if (user == null || (!string.IsNullOrEmpty(user.Message) && user.Message.Equals("userNotFound", StringComparison.CurrentCultureIgnoreCase)))
                {
                    user = await _services.InitUser();
                }

                if (user != null)
                {
                    // This second check passes the user id and can fail even after the first check
                    // succeeded. In that case the off-line notice is shown instead of a screen.
                    if (await _services.IsAppOnline(user.Id)) //Are we really online, (sometimes, IsAppOnline() returns true even the internet is not available. 
                    {
                        // Only a real email address goes straight to the main screen. An empty
                        // email or one ending in "@selritro.selritro" falls through to the expired
                        // check or to login.
                        if (user != null && !string.IsNullOrEmpty(user.Email) && !user.Email.EndsWith("@selritro.selritro"))
                        {
                            offlineTime.Stop();
                            OnShowMainScreenHandler(user);
                        }
                        //Force re-login for past subscription
                        else if (user != null && (user.State == LicenseState.ActiveExpired || user.State == LicenseState.TrialExpired))
                        {
                            //We don't have the email/psw and expired user cannot login
                            //This must log the user out and request to re-subscribe
                            await _services.Logout(user.Id);
                            // Stop the timer only after Logout finishes, so that a slow logout is
                            // still covered by the 60-second fallback.
                            offlineTime.Stop();
                            OnShowLoginHandler(user);
                        }
                       else
                        {
                           
                            offlineTime.Stop();
                            // Passing null rather than the user means the login form gets no
                            // account to prefill.
                            OnShowLoginHandler(null);
                        }
                        // Repeated stop: every branch above has already stopped the timer, so this
                        // line has no further effect.
                        offlineTime.Stop();
                    }
                    else
                    {
                        offlineTime.Stop();
                       OnOfflineEventHandler();
                    }
                }
                else
                {
                    //Go to login form
                    offlineTime.Stop();
                    // Reached only when InitUser also returned null, so the login handler receives
                    // null here as well.
                    OnShowLoginHandler(user);
                }
            }//online
            else
            {
                offlineTime.Stop();
                OnOfflineEventHandler();
            }
        }

        /// <summary>
        /// The method validates that the form is valid and then tries to login the user.
        /// If it is successful it navigates to the Main Screen.
        /// </summary>
        public void Login(string email, string password)
        {
            Login(email, password, false,null);
        }

        /// <summary>
        /// The method validates that the form is valid and then tries to login the user.
        /// If it is successful it navigates to the Main Screen.
        /// </summary>
        public async void Login(string email, string password, bool receiveNewsletter, int? userId)
        {
            // Unlike StartUp, Login does not require ShowLoginHandler or OfflineEventHandler.
            if (ShowErrorMessageHandler == null)
            {
                throw new ArgumentNullException("ShowErrorMessageHandler", "The error message event handler cannot be null.");
            }
            if (ShowMainScreenHandler == null)
            {
                throw new ArgumentNullException("ShowMainScreenHandler", "The main screen event handler cannot be null.");
            }

            // A null userId is sent to the service as 0.
            var user = await _services.LoginOrCreateNew(email, password, receiveNewsletter, userId ?? 0, null);

            // Result and Message read as empty when the response lacks them (see User), so such a
            // response falls through to the branches below. The string matches are case-sensitive.
            if (user != null && ((user.Result.Equals("no change") || user.Result.Equals("error")) || (user.Message.Contains("try again") || user.Message.Contains("error"))))
            {
                OnShowErrorMessageHandler(user.Message);
            }
            else if (user != null && !String.IsNullOrEmpty(user.Error) && !String.IsNullOrEmpty(user.Message))
            {
                OnShowErrorMessageHandler(user.Message);
            }
            else if (user != null)
            {
                OnShowMainScreenHandler(user);
            }
            else
            {
                // A null result from the service is reported as the configurable
                // invalid-credentials message.
                OnShowErrorMessageHandler(_invalidCredentialsErrorMessage);
            }
        }
        #endregion

        #region Protected

        protected virtual void OnShowMainScreenHandler(User user)
        {
            // Copy the delegate to a local so that a subscriber removed on another thread cannot
            // null it between the check and the call. The other raisers below follow the same
            // pattern.
            EventHandler<User> handler = ShowMainScreenHandler;
            if (handler != null)
            {
                handler(this, user);
            }
        }
        protected virtual void OnShowLoginHandler(User user)
        {
            EventHandler<User> handler = ShowLoginHandler;
            if (handler != null)
            {
                handler(this, user);
            }
        }

        protected virtual void OnOfflineEventHandler()
        {
            EventHandler handler = OfflineEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnShowErrorMessageHandler(string errorMessage)
        {
            EventHandler<string> handler = ShowErrorMessageHandler;
            if (handler != null)
            {
                handler(this, errorMessage);
            }
        }
        #endregion

        #endregion
    }
}
