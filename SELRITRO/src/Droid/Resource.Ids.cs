// Resource ids the app's code uses that the generated Resource.Designer.cs lacks, numbered on as aapt numbers.
#pragma warning disable 1591

namespace SELRITRO.Droid {
	
	public partial class Resource {
		
		public partial class Color {
			
			/// <summary>
			/// Within each nested class the values run on one by one past those of the generated
			/// designer, so a new id takes the next free number. Resource and its nested classes
			/// are partial, so a name already declared in Resource.Designer.cs fails the build as a
			/// duplicate member, and a number already used there makes two names point at one
			/// resource. In aapt's 0xPPTTEEEE form this value is 0x7f070018.
			/// </summary>
			public const int story_detail_row = 2131165208;
		}
		
		public partial class Dimension {
			
			/// <summary>
			/// 2131230743 is 0x7f080017 and slidingmenu_offset below is 0x7f080018. Both Dimension
			/// ids share type byte 0x08 and differ only in the entry.
			/// </summary>
			public const int shadow_width = 2131230743;
			
			/// <summary>
			/// This is the last Dimension; the next one would be 2131230745.
			/// </summary>
			public const int slidingmenu_offset = 2131230744;
		}
		
		public partial class Drawable {
			
			/// <summary>
			/// Being const, every value here is copied into each assembly that reads it at compile
			/// time, so a renumbered id takes effect there only after that assembly is rebuilt. The
			/// ten drawables run from 2130837699 to 2130837708, that is 0x7f0200c3 to 0x7f0200cc.
			/// </summary>
			public const int bookmark = 2130837699;
			
			public const int btn_pause = 2130837700;
			
			/// <summary>
			/// btn_play, mm_play and play_icon are three drawables, each with its own id.
			/// </summary>
			public const int btn_play = 2130837701;
			
			public const int favorite_empty = 2130837702;
			
			public const int favorite_full = 2130837703;
			
			public const int icon48 = 2130837704;
			
			public const int mm_play = 2130837705;
			
			public const int play_icon = 2130837706;
			
			/// <summary>
			/// shadow and the Dimension shadow_width are ids of different resource types:
			/// 2130837707 against 2131230743.
			/// </summary>
			public const int shadow = 2130837707;
			
			/// <summary>
			/// This is the last Drawable; the next one would be 2130837709.
			/// </summary>
			public const int stop_icon = 2130837708;
		}
		
		public partial class Id {
			
			/// <summary>
			/// These ids are looked up with FindViewById. Activity searches its ContentView, and
			/// SlidingActivity and SlidingListActivity search the menu after that, so when both
			/// hold a view with one id the content's view is returned. The 130 ids run from
			/// 2131034344 (0x7f0500e8) to 2131034473 (0x7f050169).
			/// </summary>
			public const int ATOS = 2131034344;
			
			public const int Area = 2131034345;
			
			public const int CancelDeleteTextView = 2131034346;
			
			public const int Country = 2131034347;
			
			public const int CountryCode = 2131034348;
			
			public const int DeleteImage = 2131034349;
			
			public const int DeleteStoryButton = 2131034350;
			
			public const int Description = 2131034351;
			
			public const int EmailAddress = 2131034352;
			
			public const int Expired_Wrapper = 2131034353;
			
			public const int LibraryButton = 2131034354;
			
			public const int Message = 2131034355;
			
			/// <summary>
			/// Name and name further down are separate constants with different values, because C#
			/// names are case-sensitive. A lookup with one never finds the view tagged with the
			/// other.
			/// </summary>
			public const int Name = 2131034356;
			
			public const int ProductPrice = 2131034357;
			
			public const int ProductTitle = 2131034358;
			
			public const int PurchaseButton = 2131034359;
			
			public const int SaveButton = 2131034360;
			
			public const int StoryBrowseRowContainer = 2131034361;
			
			public const int Textview_Browse_Register = 2131034362;
			
			public const int Thumbnail = 2131034363;
			
			public const int ageGrade = 2131034364;
			
			public const int age_row = 2131034365;
			
			public const int ar_points = 2131034366;
			
			public const int bookmark_bar = 2131034367;
			
			public const int bookmarked_btn = 2131034368;
			
			public const int btnAddBookmarkLogin = 2131034369;
			
			/// <summary>
			/// btnBack and bttnBack below are two ids, 2131034370 and 2131034381, not one name
			/// spelled twice.
			/// </summary>
			public const int btnBack = 2131034370;
			
			public const int btnCancelBookmarkLogin = 2131034371;
			
			public const int btnCancelRatingBarDialog = 2131034372;
			
			public const int btnGuest = 2131034373;
			
			public const int btnLogin = 2131034374;
			
			public const int btnRegister = 2131034375;
			
			public const int btnSend = 2131034376;
			
			public const int btnSignIn = 2131034377;
			
			public const int btnSignInSchool = 2131034378;
			
			public const int btnSubmitRatingBarDialog = 2131034379;
			
			public const int btn_Logout = 2131034380;
			
			public const int bttnBack = 2131034381;
			
			public const int buttonNo = 2131034382;
			
			/// <summary>
			/// buttonSearch, searchButton and search_btn are three separate ids, and each finds
			/// only the view tagged with it.
			/// </summary>
			public const int buttonSearch = 2131034383;
			
			public const int buttonYes = 2131034384;
			
			public const int button_back_strip_layout = 2131034385;
			
			public const int cancelDelete = 2131034386;
			
			public const int doDelete = 2131034387;
			
			public const int email_us = 2131034388;
			
			public const int emptyBookmarksMessage = 2131034389;
			
			public const int expiration = 2131034390;
			
			public const int fiction = 2131034391;
			
			public const int fiction_row = 2131034392;
			
			public const int figLanguage = 2131034393;
			
			public const int grade_row = 2131034394;
			
			public const int history_bar = 2131034395;
			
			public const int history_btn = 2131034396;
			
			/// <summary>
			/// home_btn and home_button are different ids, 2131034397 and 2131034398.
			/// </summary>
			public const int home_btn = 2131034397;
			
			public const int home_button = 2131034398;
			
			public const int imgLogo = 2131034399;
			
			public const int img_btnReturnToListen = 2131034400;
			
			public const int ivBookmark1 = 2131034401;
			
			public const int ivBookmark2 = 2131034402;
			
			public const int ivNext = 2131034403;
			
			public const int ivPlayPause = 2131034404;
			
			public const int ivPrevious = 2131034405;
			
			public const int ivThumb = 2131034406;
			
			public const int language = 2131034407;
			
			public const int layMain_Menu_Bookmarks = 2131034408;
			
			public const int layMain_Menu_Browse = 2131034409;
			
			public const int layMain_Menu_Favorites = 2131034410;
			
			public const int layMain_Menu_Search = 2131034411;
			
			public const int lexile = 2131034412;
			
			public const int lexile_label = 2131034413;
			
			public const int lexile_row = 2131034414;
			
			public const int listProducts = 2131034415;
			
			public const int llBookmarks = 2131034416;
			
			public const int llControls = 2131034417;
			
			public const int login_btn = 2131034418;
			
			public const int logoutEditText3 = 2131034419;
			
			public const int logout_btn = 2131034420;
			
			public const int menu_button = 2131034421;
			
			public const int menu_category_btn = 2131034422;
			
			public const int name = 2131034423;
			
			public const int noFavorites = 2131034424;
			
			public const int noHistory = 2131034425;
			
			public const int plh_subscribe_expiration = 2131034426;
			
			public const int popup = 2131034427;
			
			public const int popup_product = 2131034428;
			
			public const int ratingDialogBar = 2131034429;
			
			public const int refresh_btn = 2131034430;
			
			public const int rlContinueWithoutLoggin = 2131034431;
			
			public const int rlControlContainer = 2131034432;
			
			public const int searchButton = 2131034433;
			
			public const int search_bar = 2131034434;
			
			public const int search_btn = 2131034435;
			
			public const int status = 2131034436;
			
			public const int storyPlaying = 2131034437;
			
			public const int subscribe_btn = 2131034438;
			
			public const int subscribed_bar = 2131034439;
			
			public const int subscribed_btn = 2131034440;
			
			public const int textTermsOfUse = 2131034441;
			
			/// <summary>
			/// textViewBtnl1 to textViewBtnl4 are 2131034442 to 2131034445, and textViewLabel1 to
			/// textViewLabel4 follow at 2131034446 to 2131034449. Each is still a separate
			/// constant.
			/// </summary>
			public const int textViewBtnl1 = 2131034442;
			
			public const int textViewBtnl2 = 2131034443;
			
			public const int textViewBtnl3 = 2131034444;
			
			public const int textViewBtnl4 = 2131034445;
			
			public const int textViewLabel1 = 2131034446;
			
			public const int textViewLabel2 = 2131034447;
			
			public const int textViewLabel3 = 2131034448;
			
			public const int textViewLabel4 = 2131034449;
			
			public const int title = 2131034450;
			
			/// <summary>
			/// titleBar and titlebar below are distinct ids, 2131034451 and 2131034452. A lookup
			/// with the one the layout does not use does not find that view.
			/// </summary>
			public const int titleBar = 2131034451;
			
			public const int titlebar = 2131034452;
			
			/// <summary>
			/// tvCLose keeps its capital L, so Resource.Id.tvClose would not compile.
			/// </summary>
			public const int tvCLose = 2131034453;
			
			public const int tvContinueOffline = 2131034454;
			
			public const int tvNoResults = 2131034455;
			
			public const int tvRetryOffline = 2131034456;
			
			public const int tvSubscribeErrorMessage = 2131034457;
			
			public const int tvSubscribeErrorOk = 2131034458;
			
			public const int txtBookmarkLoginId = 2131034459;
			
			public const int txtBookmarkLoginPassword = 2131034460;
			
			public const int txtClickHere = 2131034461;
			
			public const int txtCloseDialog = 2131034462;
			
			public const int txtCurrentUserName = 2131034463;
			
			public const int txtDescription = 2131034464;
			
			public const int txtForgotPassword = 2131034465;
			
			public const int txtType = 2131034466;
			
			public const int txtsubscriptionStatus = 2131034467;
			
			public const int update_btn = 2131034468;
			
			public const int wbForgotPassword = 2131034469;
			
			public const int webTxtClose = 2131034470;
			
			/// <summary>
			/// webViewBrowser and webview are different ids as well.
			/// </summary>
			public const int webViewBrowser = 2131034471;
			
			public const int webview = 2131034472;
			
			/// <summary>
			/// This is the last Id; the next one added would take 2131034474.
			/// </summary>
			public const int wvRegister = 2131034473;
		}
		
		public partial class Layout {
			
			/// <summary>
			/// Layout ids go to SetContentView(int), which inflates the layout and stores the view
			/// as ContentView, or to SetBehindContentView for the sliding menu. The 35 of them run
			/// from 2130903101 (0x7f03003d) to 2130903135 (0x7f03005f).
			/// </summary>
			public const int AlertOfflineLogin = 2130903101;
			
			public const int BookmarkDelete = 2130903102;
			
			public const int CustomRateDialog = 2130903103;
			
			public const int DeleteStory = 2130903104;
			
			public const int Favorites = 2130903105;
			
			public const int History = 2130903106;
			
			public const int LoginIndividual = 2130903107;
			
			public const int LoginSchool = 2130903108;
			
			public const int LogoutControls = 2130903109;
			
			public const int MainControls = 2130903110;
			
			public const int MainControls_FreeTrial = 2130903111;
			
			/// <summary>
			/// Menu and Shared_Menu further down are two separate layouts, with ids 2130903112 and
			/// 2130903117.
			/// </summary>
			public const int Menu = 2130903112;
			
			public const int My_Account = 2130903113;
			
			public const int RegistrationIntro = 2130903114;
			
			public const int RegistrationMenuLogout = 2130903115;
			
			public const int SchoolSearch = 2130903116;
			
			public const int Shared_Menu = 2130903117;
			
			public const int SpinnerItem = 2130903118;
			
			public const int StoryLayout = 2130903119;
			
			public const int StudentBookmarkLogin = 2130903120;
			
			public const int StudentLogedIn = 2130903121;
			
			public const int TermsDialog = 2130903122;
			
			public const int browse_categories_substations = 2130903123;
			
			public const int browse_grouped_categories = 2130903124;
			
			public const int country_listitem = 2130903125;
			
			public const int delete_listitem = 2130903126;
			
			public const int forgot_password_layout = 2130903127;
			
			public const int group_listitem = 2130903128;
			
			/// <summary>
			/// offline and offline_quit are separate layouts, 2130903129 and 2130903130.
			/// </summary>
			public const int offline = 2130903129;
			
			public const int offline_quit = 2130903130;
			
			public const int school_listitem = 2130903131;
			
			public const int story_listitem = 2130903132;
			
			public const int subscribe_error = 2130903133;
			
			public const int subscribe_listitem = 2130903134;
			
			/// <summary>
			/// This is the last Layout; the next one would be 2130903136.
			/// </summary>
			public const int webview_dialog = 2130903135;
		}
		
		public partial class String {
			
			/// <summary>
			/// Inside Resource, the simple name String binds to this nested class rather than
			/// System.String, so code placed within Resource must write System.String for text.
			/// These are int ids of string resources, not the text itself. The 33 ids run from
			/// 2130968711 (0x7f040087) to 2130968743 (0x7f0400a7).
			/// </summary>
			public const int ForgotPasswordUrl = 2130968711;
			
			public const int InvalidPassword = 2130968712;
			
			public const int PasswordRequired = 2130968713;
			
			public const int ProfileDateCanceled = 2130968714;
			
			public const int ProfileDateExpired = 2130968715;
			
			public const int ProfileSubscriptionActive = 2130968716;
			
			public const int ProfileSubscriptionCanceled = 2130968717;
			
			public const int RatingAcknowledgement = 2130968718;
			
			public const int RegisterWeb = 2130968719;
			
			public const int ServiceUrl = 2130968720;
			
			public const int appVersion = 2130968721;
			
			public const int audio_paused_network = 2130968722;
			
			public const int bookmarksEmpty = 2130968723;
			
			public const int e_service_anonymous_password = 2130968724;
			
			public const int emailConfirmationMessage = 2130968725;
			
			public const int emailFormatMessage = 2130968726;
			
			public const int emailPasswordErrorMessage = 2130968727;
			
			public const int error_login_null = 2130968728;
			
			public const int favoritesHeader = 2130968729;
			
			public const int historyHeader = 2130968730;
			
			public const int login_btn_country = 2130968731;
			
			public const int login_btn_school = 2130968732;
			
			public const int login_btn_state = 2130968733;
			
			public const int menu_bookmarks = 2130968734;
			
			public const int notOnline = 2130968735;
			
			public const int playback_error = 2130968736;
			
			public const int playback_error_by_no_memory = 2130968737;
			
			public const int playback_error_by_server_down = 2130968738;
			
			public const int playback_error_by_unsupported = 2130968739;
			
			public const int register_url = 2130968740;
			
			public const int search_no_input = 2130968741;
			
			public const int selritro_help_url = 2130968742;
			
			/// <summary>
			/// This is the last String; the next one would be 2130968744.
			/// </summary>
			public const int subscribe_error_message = 2130968743;
		}
	}
}
