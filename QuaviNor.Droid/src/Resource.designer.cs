#pragma warning disable 1591

namespace QuaviNor.Droid {
	
	
	/// <summary>
	///  Resource  wrapper class 
	/// </summary>
	public partial class Resource {
		
		public partial class Id {
			
			// aapt resource value: 0x7F070032
			public const int ALT = 2131296306;
			
			// aapt resource value: 0x7F070033
			public const int CTRL = 2131296307;
			
			// aapt resource value: 0x7F070034
			public const int FUNCTION = 2131296308;
			
			// aapt resource value: 0x7F070035
			public const int META = 2131296309;
			
			// aapt resource value: 0x7F070036
			public const int SHIFT = 2131296310;
			
			// aapt resource value: 0x7F070037
			public const int SYM = 2131296311;
			
			// aapt resource value: 0x7F0700C7
			public const int ScrollView01 = 2131296455;
			
			// aapt resource value: 0x7F0700D7
			public const int action0 = 2131296471;
			
			// aapt resource value: 0x7F0700EC
			public const int actionBarItemTextView = 2131296492;
			
			// aapt resource value: 0x7F07007C
			public const int action_bar = 2131296380;
			
			// aapt resource value: 0x7F070001
			public const int action_bar_activity_content = 2131296257;
			
			// aapt resource value: 0x7F07007B
			public const int action_bar_container = 2131296379;
			
			// aapt resource value: 0x7F070077
			public const int action_bar_root = 2131296375;
			
			// aapt resource value: 0x7F070002
			public const int action_bar_spinner = 2131296258;
			
			// aapt resource value: 0x7F07005B
			public const int action_bar_subtitle = 2131296347;
			
			// aapt resource value: 0x7F07005A
			public const int action_bar_title = 2131296346;
			
			// aapt resource value: 0x7F0700D4
			public const int action_container = 2131296468;
			
			// aapt resource value: 0x7F07007D
			public const int action_context_bar = 2131296381;
			
			// aapt resource value: 0x7F0700DB
			public const int action_divider = 2131296475;
			
			// aapt resource value: 0x7F0700D5
			public const int action_image = 2131296469;
			
			// aapt resource value: 0x7F070003
			public const int action_menu_divider = 2131296259;
			
			// aapt resource value: 0x7F070004
			public const int action_menu_presenter = 2131296260;
			
			// aapt resource value: 0x7F070079
			public const int action_mode_bar = 2131296377;
			
			// aapt resource value: 0x7F070078
			public const int action_mode_bar_stub = 2131296376;
			
			// aapt resource value: 0x7F07005C
			public const int action_mode_close_button = 2131296348;
			
			// aapt resource value: 0x7F07017F
			public const int action_search = 2131296639;
			
			// aapt resource value: 0x7F0700D6
			public const int action_text = 2131296470;
			
			// aapt resource value: 0x7F0700EB
			public const int actionbarSubtitleView = 2131296491;
			
			// aapt resource value: 0x7F0700EA
			public const int actionbarTitleView = 2131296490;
			
			// aapt resource value: 0x7F0700E4
			public const int actions = 2131296484;
			
			// aapt resource value: 0x7F07005D
			public const int activity_chooser_view_content = 2131296349;
			
			// aapt resource value: 0x7F070027
			public const int add = 2131296295;
			
			// aapt resource value: 0x7F070070
			public const int alertTitle = 2131296368;
			
			// aapt resource value: 0x7F070052
			public const int all = 2131296338;
			
			// aapt resource value: 0x7F070038
			public const int always = 2131296312;
			
			// aapt resource value: 0x7F070056
			public const int async = 2131296342;
			
			// aapt resource value: 0x7F070044
			public const int auto = 2131296324;
			
			// aapt resource value: 0x7F07002F
			public const int beginning = 2131296303;
			
			// aapt resource value: 0x7F07012F
			public const int blackLine = 2131296559;
			
			// aapt resource value: 0x7F070057
			public const int blocking = 2131296343;
			
			// aapt resource value: 0x7F0700A6
			public const int bluetoothDeviceRecyclerView = 2131296422;
			
			// aapt resource value: 0x7F07003D
			public const int bottom = 2131296317;
			
			// aapt resource value: 0x7F070098
			public const int btnCancel = 2131296408;
			
			// aapt resource value: 0x7F0700A0
			public const int btnDisconnect = 2131296416;
			
			// aapt resource value: 0x7F070110
			public const int btnFind = 2131296528;
			
			// aapt resource value: 0x7F070099
			public const int btnOk = 2131296409;
			
			// aapt resource value: 0x7F070168
			public const int btnPropertySortAsc = 2131296616;
			
			// aapt resource value: 0x7F070169
			public const int btnPropertySortDesc = 2131296617;
			
			// aapt resource value: 0x7F07016B
			public const int btnPropertySortHasPhoto = 2131296619;
			
			// aapt resource value: 0x7F070163
			public const int btnPropertySortHasSubitems = 2131296611;
			
			// aapt resource value: 0x7F07016C
			public const int btnPropertySortNoPhoto = 2131296620;
			
			// aapt resource value: 0x7F070164
			public const int btnPropertySortNoSubitems = 2131296612;
			
			// aapt resource value: 0x7F0700FC
			public const int btnRefine = 2131296508;
			
			// aapt resource value: 0x7F070160
			public const int btnResetSortPropertySettings = 2131296608;
			
			// aapt resource value: 0x7F0700B1
			public const int btnSave = 2131296433;
			
			// aapt resource value: 0x7F070096
			public const int btnScan = 2131296406;
			
			// aapt resource value: 0x7F070140
			public const int btnSearchClear = 2131296576;
			
			// aapt resource value: 0x7F0700FD
			public const int btnSetDefaultPropertyValues = 2131296509;
			
			// aapt resource value: 0x7F07011D
			public const int btnShowBoth = 2131296541;
			
			// aapt resource value: 0x7F07011B
			public const int btnShowItems = 2131296539;
			
			// aapt resource value: 0x7F07011C
			public const int btnShowSubItems = 2131296540;
			
			// aapt resource value: 0x7F070063
			public const int buttonPanel = 2131296355;
			
			// aapt resource value: 0x7F070135
			public const int cameraImageView = 2131296565;
			
			// aapt resource value: 0x7F0700D8
			public const int cancel_action = 2131296472;
			
			// aapt resource value: 0x7F070045
			public const int center = 2131296325;
			
			// aapt resource value: 0x7F070046
			public const int center_horizontal = 2131296326;
			
			// aapt resource value: 0x7F070047
			public const int center_vertical = 2131296327;
			
			// aapt resource value: 0x7F07016D
			public const int checkBox = 2131296621;
			
			// aapt resource value: 0x7F070073
			public const int checkbox = 2131296371;
			
			// aapt resource value: 0x7F0700E0
			public const int chronometer = 2131296480;
			
			// aapt resource value: 0x7F0700CF
			public const int ckbRememberUsername = 2131296463;
			
			// aapt resource value: 0x7F07004E
			public const int clip_horizontal = 2131296334;
			
			// aapt resource value: 0x7F07004F
			public const int clip_vertical = 2131296335;
			
			// aapt resource value: 0x7F070039
			public const int collapseActionView = 2131296313;
			
			// aapt resource value: 0x7F0700AA
			public const int configFragment = 2131296426;
			
			// aapt resource value: 0x7F0700B4
			public const int container = 2131296436;
			
			// aapt resource value: 0x7F070170
			public const int content = 2131296624;
			
			// aapt resource value: 0x7F07017A
			public const int contentFrame = 2131296634;
			
			// aapt resource value: 0x7F070066
			public const int contentPanel = 2131296358;
			
			// aapt resource value: 0x7F070122
			public const int content_frame = 2131296546;
			
			// aapt resource value: 0x7F0700B5
			public const int coordinator = 2131296437;
			
			// aapt resource value: 0x7F07010C
			public const int coordinatorParent = 2131296524;
			
			// aapt resource value: 0x7F0700F6
			public const int currentItemDescriptionView = 2131296502;
			
			// aapt resource value: 0x7F0700F2
			public const int currentItemInfo = 2131296498;
			
			// aapt resource value: 0x7F0700F5
			public const int currentItemTextView = 2131296501;
			
			// aapt resource value: 0x7F07006D
			public const int custom = 2131296365;
			
			// aapt resource value: 0x7F07006C
			public const int customPanel = 2131296364;
			
			// aapt resource value: 0x7F07012E
			public const int dateText = 2131296558;
			
			// aapt resource value: 0x7F070138
			public const int datetimeClear = 2131296568;
			
			// aapt resource value: 0x7F070136
			public const int datetimeLayout = 2131296566;
			
			// aapt resource value: 0x7F070137
			public const int datetimeValue = 2131296567;
			
			// aapt resource value: 0x7F07007A
			public const int decor_content_parent = 2131296378;
			
			// aapt resource value: 0x7F070060
			public const int default_activity_button = 2131296352;
			
			// aapt resource value: 0x7F0700B7
			public const int design_bottom_sheet = 2131296439;
			
			// aapt resource value: 0x7F0700BE
			public const int design_menu_item_action_area = 2131296446;
			
			// aapt resource value: 0x7F0700BD
			public const int design_menu_item_action_area_stub = 2131296445;
			
			// aapt resource value: 0x7F0700BC
			public const int design_menu_item_text = 2131296444;
			
			// aapt resource value: 0x7F0700BB
			public const int design_navigation_view = 2131296443;
			
			// aapt resource value: 0x7F070020
			public const int disableHome = 2131296288;
			
			// aapt resource value: 0x7F07013C
			public const int displayName = 2131296572;
			
			// aapt resource value: 0x7F070121
			public const int drawer_layout = 2131296545;
			
			// aapt resource value: 0x7F07007E
			public const int edit_query = 2131296382;
			
			// aapt resource value: 0x7F070030
			public const int end = 2131296304;
			
			// aapt resource value: 0x7F0700E6
			public const int end_padder = 2131296486;
			
			// aapt resource value: 0x7F07003F
			public const int enterAlways = 2131296319;
			
			// aapt resource value: 0x7F070040
			public const int enterAlwaysCollapsed = 2131296320;
			
			// aapt resource value: 0x7F07010F
			public const int etSearch = 2131296527;
			
			// aapt resource value: 0x7F070091
			public const int etxtDisplayValue = 2131296401;
			
			// aapt resource value: 0x7F070095
			public const int etxtLabelId = 2131296405;
			
			// aapt resource value: 0x7F07013F
			public const int etxtSearch = 2131296575;
			
			// aapt resource value: 0x7F070041
			public const int exitUntilCollapsed = 2131296321;
			
			// aapt resource value: 0x7F07005E
			public const int expand_activities_button = 2131296350;
			
			// aapt resource value: 0x7F070072
			public const int expanded_menu = 2131296370;
			
			// aapt resource value: 0x7F07014C
			public const int expanderImageView = 2131296588;
			
			// aapt resource value: 0x7F070050
			public const int fill = 2131296336;
			
			// aapt resource value: 0x7F070051
			public const int fill_horizontal = 2131296337;
			
			// aapt resource value: 0x7F070048
			public const int fill_vertical = 2131296328;
			
			// aapt resource value: 0x7F070054
			public const int @fixed = 2131296340;
			
			// aapt resource value: 0x7F070150
			public const int flPropertyFragment = 2131296592;
			
			// aapt resource value: 0x7F07011E
			public const int flSortFragment = 2131296542;
			
			// aapt resource value: 0x7F070058
			public const int forever = 2131296344;
			
			// aapt resource value: 0x7F07000A
			public const int ghost_view = 2131296266;
			
			// aapt resource value: 0x7F070005
			public const int home = 2131296261;
			
			// aapt resource value: 0x7F070021
			public const int homeAsUp = 2131296289;
			
			// aapt resource value: 0x7F070062
			public const int icon = 2131296354;
			
			// aapt resource value: 0x7F0700E5
			public const int icon_group = 2131296485;
			
			// aapt resource value: 0x7F07003A
			public const int ifRoom = 2131296314;
			
			// aapt resource value: 0x7F07005F
			public const int image = 2131296351;
			
			// aapt resource value: 0x7F070142
			public const int imgAddPhoto = 2131296578;
			
			// aapt resource value: 0x7F0700C0
			public const int imgFullScreenImage = 2131296448;
			
			// aapt resource value: 0x7F070134
			public const int imgIcActionDownload = 2131296564;
			
			// aapt resource value: 0x7F070176
			public const int imgTipImage = 2131296630;
			
			// aapt resource value: 0x7F07014A
			public const int indicatorRelativeLayout = 2131296586;
			
			// aapt resource value: 0x7F0700E1
			public const int info = 2131296481;
			
			// aapt resource value: 0x7F070059
			public const int italic = 2131296345;
			
			// aapt resource value: 0x7F070141
			public const int itemList = 2131296577;
			
			// aapt resource value: 0x7F0700EE
			public const int itemViewPager = 2131296494;
			
			// aapt resource value: 0x7F070000
			public const int item_touch_helper_previous_elevation = 2131296256;
			
			// aapt resource value: 0x7F0700B3
			public const int largeLabel = 2131296435;
			
			// aapt resource value: 0x7F070157
			public const int lastItemPropertyLine = 2131296599;
			
			// aapt resource value: 0x7F070049
			public const int left = 2131296329;
			
			// aapt resource value: 0x7F07012A
			public const int leftPane = 2131296554;
			
			// aapt resource value: 0x7F070127
			public const int leftViewPager = 2131296551;
			
			// aapt resource value: 0x7F070123
			public const int left_drawer = 2131296547;
			
			// aapt resource value: 0x7F070017
			public const int line1 = 2131296279;
			
			// aapt resource value: 0x7F070018
			public const int line3 = 2131296280;
			
			// aapt resource value: 0x7F07001D
			public const int listMode = 2131296285;
			
			// aapt resource value: 0x7F070061
			public const int list_item = 2131296353;
			
			// aapt resource value: 0x7F0700F3
			public const int llBackgroundFlashCurrentItem = 2131296499;
			
			// aapt resource value: 0x7F07015A
			public const int llButtonSeparator = 2131296602;
			
			// aapt resource value: 0x7F07009D
			public const int llConnectedDevice = 2131296413;
			
			// aapt resource value: 0x7F070101
			public const int llContent = 2131296513;
			
			// aapt resource value: 0x7F0700F4
			public const int llCurrentItem = 2131296500;
			
			// aapt resource value: 0x7F070097
			public const int llDescription = 2131296407;
			
			// aapt resource value: 0x7F07015B
			public const int llDeselectAllProperties = 2131296603;
			
			// aapt resource value: 0x7F07012C
			public const int llDetails = 2131296556;
			
			// aapt resource value: 0x7F0700A1
			public const int llDivider = 2131296417;
			
			// aapt resource value: 0x7F070113
			public const int llDivider0 = 2131296531;
			
			// aapt resource value: 0x7F070115
			public const int llDivider1 = 2131296533;
			
			// aapt resource value: 0x7F070116
			public const int llDivider2 = 2131296534;
			
			// aapt resource value: 0x7F070109
			public const int llHeaders = 2131296521;
			
			// aapt resource value: 0x7F07010A
			public const int llHeadersContent = 2131296522;
			
			// aapt resource value: 0x7F070100
			public const int llItemValuesContent = 2131296512;
			
			// aapt resource value: 0x7F070093
			public const int llLabelId = 2131296403;
			
			// aapt resource value: 0x7F070112
			public const int llLeft = 2131296530;
			
			// aapt resource value: 0x7F070092
			public const int llLine = 2131296402;
			
			// aapt resource value: 0x7F0700F1
			public const int llLineleft = 2131296497;
			
			// aapt resource value: 0x7F0700F7
			public const int llLineright = 2131296503;
			
			// aapt resource value: 0x7F070111
			public const int llMain = 2131296529;
			
			// aapt resource value: 0x7F07010D
			public const int llOverView = 2131296525;
			
			// aapt resource value: 0x7F07013D
			public const int llPropertyListView = 2131296573;
			
			// aapt resource value: 0x7F070167
			public const int llPropertySortOptionsButtons = 2131296615;
			
			// aapt resource value: 0x7F07016A
			public const int llPropertySortOptionsButtonsSecondRow = 2131296618;
			
			// aapt resource value: 0x7F070162
			public const int llPropertySortOptionsSubitems = 2131296610;
			
			// aapt resource value: 0x7F0700A2
			public const int llScanForValue = 2131296418;
			
			// aapt resource value: 0x7F07013E
			public const int llSearch = 2131296574;
			
			// aapt resource value: 0x7F07010E
			public const int llSearchBar = 2131296526;
			
			// aapt resource value: 0x7F0700FB
			public const int llSearchHolder = 2131296507;
			
			// aapt resource value: 0x7F070159
			public const int llSelectAllProperties = 2131296601;
			
			// aapt resource value: 0x7F070102
			public const int llSelectedItemIndicator = 2131296514;
			
			// aapt resource value: 0x7F070154
			public const int llSelectedLine = 2131296596;
			
			// aapt resource value: 0x7F0700C4
			public const int llSeperatorLine = 2131296452;
			
			// aapt resource value: 0x7F070161
			public const int llSeperatorLine2 = 2131296609;
			
			// aapt resource value: 0x7F070165
			public const int llSeperatorLineSubitemOptions = 2131296613;
			
			// aapt resource value: 0x7F070118
			public const int llSettings = 2131296536;
			
			// aapt resource value: 0x7F07011A
			public const int llShowOptions = 2131296538;
			
			// aapt resource value: 0x7F07008E
			public const int llSubItemId = 2131296398;
			
			// aapt resource value: 0x7F07008D
			public const int llSubItemScrollViewContent = 2131296397;
			
			// aapt resource value: 0x7F070103
			public const int llTabs = 2131296515;
			
			// aapt resource value: 0x7F070179
			public const int logEntryList = 2131296633;
			
			// aapt resource value: 0x7F0700C6
			public const int loginBackground = 2131296454;
			
			// aapt resource value: 0x7F0700D1
			public const int loginButton = 2131296465;
			
			// aapt resource value: 0x7F0700D2
			public const int loginConfigurationButton = 2131296466;
			
			// aapt resource value: 0x7F0700D0
			public const int loginErrorMessageLabel = 2131296464;
			
			// aapt resource value: 0x7F0700CA
			public const int loginFields = 2131296458;
			
			// aapt resource value: 0x7F0700C8
			public const int loginFrame = 2131296456;
			
			// aapt resource value: 0x7F0700C9
			public const int loginLogo = 2131296457;
			
			// aapt resource value: 0x7F0700CD
			public const int loginPasswordEdit = 2131296461;
			
			// aapt resource value: 0x7F0700CB
			public const int loginTitle = 2131296459;
			
			// aapt resource value: 0x7F0700CC
			public const int loginUsernameEdit = 2131296460;
			
			// aapt resource value: 0x7F07017C
			public const int masked = 2131296636;
			
			// aapt resource value: 0x7F0700DA
			public const int media_actions = 2131296474;
			
			// aapt resource value: 0x7F070178
			public const int message = 2131296632;
			
			// aapt resource value: 0x7F070031
			public const int middle = 2131296305;
			
			// aapt resource value: 0x7F070053
			public const int mini = 2131296339;
			
			// aapt resource value: 0x7F070028
			public const int multiply = 2131296296;
			
			// aapt resource value: 0x7F070120
			public const int navigationView = 2131296544;
			
			// aapt resource value: 0x7F0700BA
			public const int navigation_header_container = 2131296442;
			
			// aapt resource value: 0x7F07003B
			public const int never = 2131296315;
			
			// aapt resource value: 0x7F0700F8
			public const int nextButton = 2131296504;
			
			// aapt resource value: 0x7F0700D3
			public const int noConnectionsErrorLabel = 2131296467;
			
			// aapt resource value: 0x7F070022
			public const int none = 2131296290;
			
			// aapt resource value: 0x7F07001E
			public const int normal = 2131296286;
			
			// aapt resource value: 0x7F0700E3
			public const int notification_background = 2131296483;
			
			// aapt resource value: 0x7F0700DD
			public const int notification_main_column = 2131296477;
			
			// aapt resource value: 0x7F0700DC
			public const int notification_main_column_container = 2131296476;
			
			// aapt resource value: 0x7F070129
			public const int observationContent = 2131296553;
			
			// aapt resource value: 0x7F07012D
			public const int observationFrameLayout = 2131296557;
			
			// aapt resource value: 0x7F0700FA
			public const int observationItemsListItemDescription = 2131296506;
			
			// aapt resource value: 0x7F0700F9
			public const int observationItemsListItemDisplayValue = 2131296505;
			
			// aapt resource value: 0x7F0700ED
			public const int observationScrollViewHolder = 2131296493;
			
			// aapt resource value: 0x7F070128
			public const int pagingTextView = 2131296552;
			
			// aapt resource value: 0x7F07004C
			public const int parallax = 2131296332;
			
			// aapt resource value: 0x7F070065
			public const int parentPanel = 2131296357;
			
			// aapt resource value: 0x7F07000B
			public const int parent_matrix = 2131296267;
			
			// aapt resource value: 0x7F070177
			public const int pgbToolbar = 2131296631;
			
			// aapt resource value: 0x7F070149
			public const int photoIndicatorLayout = 2131296585;
			
			// aapt resource value: 0x7F0700E9
			public const int photoIndicatorView = 2131296489;
			
			// aapt resource value: 0x7F07014B
			public const int photoIndicatorViewProperty = 2131296587;
			
			// aapt resource value: 0x7F07014E
			public const int photoLayout = 2131296590;
			
			// aapt resource value: 0x7F07004D
			public const int pin = 2131296333;
			
			// aapt resource value: 0x7F070133
			public const int placeholderLayout = 2131296563;
			
			// aapt resource value: 0x7F0700F0
			public const int prevButton = 2131296496;
			
			// aapt resource value: 0x7F070132
			public const int progressBar = 2131296562;
			
			// aapt resource value: 0x7F070006
			public const int progress_circular = 2131296262;
			
			// aapt resource value: 0x7F070007
			public const int progress_horizontal = 2131296263;
			
			// aapt resource value: 0x7F07014D
			public const int propertyContentRelativeLayout = 2131296589;
			
			// aapt resource value: 0x7F07013A
			public const int propertyDecimal = 2131296570;
			
			// aapt resource value: 0x7F07013B
			public const int propertyInteger = 2131296571;
			
			// aapt resource value: 0x7F070148
			public const int propertyLabel = 2131296584;
			
			// aapt resource value: 0x7F070146
			public const int propertyLayout = 2131296582;
			
			// aapt resource value: 0x7F0700E7
			public const int propertyNameText = 2131296487;
			
			// aapt resource value: 0x7F070139
			public const int propertyNotificationText = 2131296569;
			
			// aapt resource value: 0x7F070145
			public const int propertyString = 2131296581;
			
			// aapt resource value: 0x7F07014F
			public const int propertyValue = 2131296591;
			
			// aapt resource value: 0x7F0700E8
			public const int propertyValueText = 2131296488;
			
			// aapt resource value: 0x7F070075
			public const int radio = 2131296373;
			
			// aapt resource value: 0x7F07010B
			public const int recyclerView = 2131296523;
			
			// aapt resource value: 0x7F0700C1
			public const int recyclerViewExtraInfoValues = 2131296449;
			
			// aapt resource value: 0x7F07015C
			public const int recyclerViewSelectableProperties = 2131296604;
			
			// aapt resource value: 0x7F07004A
			public const int right = 2131296330;
			
			// aapt resource value: 0x7F0700E2
			public const int right_icon = 2131296482;
			
			// aapt resource value: 0x7F0700DE
			public const int right_side = 2131296478;
			
			// aapt resource value: 0x7F07009A
			public const int rlContainer = 2131296410;
			
			// aapt resource value: 0x7F07011F
			public const int rlContent = 2131296543;
			
			// aapt resource value: 0x7F07015E
			public const int rlHeader = 2131296606;
			
			// aapt resource value: 0x7F070172
			public const int rlParent = 2131296626;
			
			// aapt resource value: 0x7F070152
			public const int rlTab = 2131296594;
			
			// aapt resource value: 0x7F0700C5
			public const int rvItems = 2131296453;
			
			// aapt resource value: 0x7F0700B0
			public const int rvProperties = 2131296432;
			
			// aapt resource value: 0x7F070144
			public const int rvThumbnails = 2131296580;
			
			// aapt resource value: 0x7F07000C
			public const int save_image_matrix = 2131296268;
			
			// aapt resource value: 0x7F07000D
			public const int save_non_transition_alpha = 2131296269;
			
			// aapt resource value: 0x7F07000E
			public const int save_scale_type = 2131296270;
			
			// aapt resource value: 0x7F070029
			public const int screen = 2131296297;
			
			// aapt resource value: 0x7F070042
			public const int scroll = 2131296322;
			
			// aapt resource value: 0x7F07006B
			public const int scrollIndicatorDown = 2131296363;
			
			// aapt resource value: 0x7F070067
			public const int scrollIndicatorUp = 2131296359;
			
			// aapt resource value: 0x7F070068
			public const int scrollView = 2131296360;
			
			// aapt resource value: 0x7F07015D
			public const int scrollViewContent = 2131296605;
			
			// aapt resource value: 0x7F070055
			public const int scrollable = 2131296341;
			
			// aapt resource value: 0x7F070080
			public const int search_badge = 2131296384;
			
			// aapt resource value: 0x7F07007F
			public const int search_bar = 2131296383;
			
			// aapt resource value: 0x7F070081
			public const int search_button = 2131296385;
			
			// aapt resource value: 0x7F070086
			public const int search_close_btn = 2131296390;
			
			// aapt resource value: 0x7F070082
			public const int search_edit_frame = 2131296386;
			
			// aapt resource value: 0x7F070088
			public const int search_go_btn = 2131296392;
			
			// aapt resource value: 0x7F070083
			public const int search_mag_icon = 2131296387;
			
			// aapt resource value: 0x7F070084
			public const int search_plate = 2131296388;
			
			// aapt resource value: 0x7F070085
			public const int search_src_text = 2131296389;
			
			// aapt resource value: 0x7F070089
			public const int search_voice_btn = 2131296393;
			
			// aapt resource value: 0x7F07008A
			public const int select_dialog_listview = 2131296394;
			
			// aapt resource value: 0x7F07008C
			public const int seperator = 2131296396;
			
			// aapt resource value: 0x7F07012B
			public const int seperatorButtons = 2131296555;
			
			// aapt resource value: 0x7F07016F
			public const int sheetListItemDescription = 2131296623;
			
			// aapt resource value: 0x7F07016E
			public const int sheetListItemDisplayName = 2131296622;
			
			// aapt resource value: 0x7F070171
			public const int sheetListView = 2131296625;
			
			// aapt resource value: 0x7F070074
			public const int shortcut = 2131296372;
			
			// aapt resource value: 0x7F070023
			public const int showCustom = 2131296291;
			
			// aapt resource value: 0x7F070024
			public const int showHome = 2131296292;
			
			// aapt resource value: 0x7F070025
			public const int showTitle = 2131296293;
			
			// aapt resource value: 0x7F0700B2
			public const int smallLabel = 2131296434;
			
			// aapt resource value: 0x7F0700B9
			public const int snackbar_action = 2131296441;
			
			// aapt resource value: 0x7F0700B8
			public const int snackbar_text = 2131296440;
			
			// aapt resource value: 0x7F070043
			public const int snap = 2131296323;
			
			// aapt resource value: 0x7F070064
			public const int spacer = 2131296356;
			
			// aapt resource value: 0x7F070008
			public const int split_action_bar = 2131296264;
			
			// aapt resource value: 0x7F070166
			public const int spnProperties = 2131296614;
			
			// aapt resource value: 0x7F07002A
			public const int src_atop = 2131296298;
			
			// aapt resource value: 0x7F07002B
			public const int src_in = 2131296299;
			
			// aapt resource value: 0x7F07002C
			public const int src_over = 2131296300;
			
			// aapt resource value: 0x7F07004B
			public const int start = 2131296331;
			
			// aapt resource value: 0x7F0700D9
			public const int status_bar_latest_event_content = 2131296473;
			
			// aapt resource value: 0x7F0700EF
			public const int subItemViewPager = 2131296495;
			
			// aapt resource value: 0x7F070076
			public const int submenuarrow = 2131296374;
			
			// aapt resource value: 0x7F070087
			public const int submit_area = 2131296391;
			
			// aapt resource value: 0x7F070156
			public const int switchShowHide = 2131296598;
			
			// aapt resource value: 0x7F0700A4
			public const int swtScanForValue = 2131296420;
			
			// aapt resource value: 0x7F07017E
			public const int sync = 2131296638;
			
			// aapt resource value: 0x7F07017D
			public const int sync_remove = 2131296637;
			
			// aapt resource value: 0x7F070173
			public const int tabDots = 2131296627;
			
			// aapt resource value: 0x7F070125
			public const int tabItems = 2131296549;
			
			// aapt resource value: 0x7F07001F
			public const int tabMode = 2131296287;
			
			// aapt resource value: 0x7F070126
			public const int tabProperties = 2131296550;
			
			// aapt resource value: 0x7F070105
			public const int tabRefineItemProperties = 2131296517;
			
			// aapt resource value: 0x7F070107
			public const int tabRefineOverviewProperties = 2131296519;
			
			// aapt resource value: 0x7F070104
			public const int tabRefineSort = 2131296516;
			
			// aapt resource value: 0x7F070106
			public const int tabRefineSubitemProperties = 2131296518;
			
			// aapt resource value: 0x7F070124
			public const int tabs = 2131296548;
			
			// aapt resource value: 0x7F070019
			public const int tag_transition_group = 2131296281;
			
			// aapt resource value: 0x7F07001A
			public const int text = 2131296282;
			
			// aapt resource value: 0x7F07001B
			public const int text2 = 2131296283;
			
			// aapt resource value: 0x7F07006A
			public const int textSpacerNoButtons = 2131296362;
			
			// aapt resource value: 0x7F070069
			public const int textSpacerNoTitle = 2131296361;
			
			// aapt resource value: 0x7F0700BF
			public const int text_input_password_toggle = 2131296447;
			
			// aapt resource value: 0x7F070014
			public const int textinput_counter = 2131296276;
			
			// aapt resource value: 0x7F070015
			public const int textinput_error = 2131296277;
			
			// aapt resource value: 0x7F070131
			public const int thumbnailImage = 2131296561;
			
			// aapt resource value: 0x7F0700DF
			public const int time = 2131296479;
			
			// aapt resource value: 0x7F07001C
			public const int title = 2131296284;
			
			// aapt resource value: 0x7F070147
			public const int titleBackgroundView = 2131296583;
			
			// aapt resource value: 0x7F070071
			public const int titleDividerNoCustom = 2131296369;
			
			// aapt resource value: 0x7F070114
			public const int titleLabelItems = 2131296532;
			
			// aapt resource value: 0x7F07006F
			public const int title_template = 2131296367;
			
			// aapt resource value: 0x7F0700A7
			public const int toolbar = 2131296423;
			
			// aapt resource value: 0x7F07003E
			public const int top = 2131296318;
			
			// aapt resource value: 0x7F07006E
			public const int topPanel = 2131296366;
			
			// aapt resource value: 0x7F0700B6
			public const int touch_outside = 2131296438;
			
			// aapt resource value: 0x7F07000F
			public const int transition_current_scene = 2131296271;
			
			// aapt resource value: 0x7F070010
			public const int transition_layout_save = 2131296272;
			
			// aapt resource value: 0x7F070011
			public const int transition_position = 2131296273;
			
			// aapt resource value: 0x7F070012
			public const int transition_scene_layoutid_cache = 2131296274;
			
			// aapt resource value: 0x7F070013
			public const int transition_transform = 2131296275;
			
			// aapt resource value: 0x7F0700FE
			public const int tvNumberOfItems = 2131296510;
			
			// aapt resource value: 0x7F0700FF
			public const int tvRefinementOptions = 2131296511;
			
			// aapt resource value: 0x7F07009C
			public const int txtBluetoothDeviceListItemDescription = 2131296412;
			
			// aapt resource value: 0x7F07009B
			public const int txtBluetoothDeviceListItemDisplayName = 2131296411;
			
			// aapt resource value: 0x7F07009F
			public const int txtConnectedDeviceAddress = 2131296415;
			
			// aapt resource value: 0x7F07009E
			public const int txtConnectedDeviceName = 2131296414;
			
			// aapt resource value: 0x7F0700A8
			public const int txtConnectionStatus = 2131296424;
			
			// aapt resource value: 0x7F0700AB
			public const int txtDefaultPropertyValuePropertyName = 2131296427;
			
			// aapt resource value: 0x7F0700AC
			public const int txtDefaultPropertyValueStringValue = 2131296428;
			
			// aapt resource value: 0x7F0700A5
			public const int txtDeviceListTitle = 2131296421;
			
			// aapt resource value: 0x7F070094
			public const int txtDisplayValue = 2131296404;
			
			// aapt resource value: 0x7F0700AF
			public const int txtExplainDefaults = 2131296431;
			
			// aapt resource value: 0x7F070175
			public const int txtFullText = 2131296629;
			
			// aapt resource value: 0x7F070158
			public const int txtInfo = 2131296600;
			
			// aapt resource value: 0x7F0700C2
			public const int txtKey = 2131296450;
			
			// aapt resource value: 0x7F070143
			public const int txtNoPhotos = 2131296579;
			
			// aapt resource value: 0x7F070090
			public const int txtParentDisplayValue = 2131296400;
			
			// aapt resource value: 0x7F0700AD
			public const int txtPropertyName = 2131296429;
			
			// aapt resource value: 0x7F070151
			public const int txtReadOnlyText = 2131296593;
			
			// aapt resource value: 0x7F0700CE
			public const int txtRemember = 2131296462;
			
			// aapt resource value: 0x7F0700A9
			public const int txtResults = 2131296425;
			
			// aapt resource value: 0x7F0700A3
			public const int txtScanValue = 2131296419;
			
			// aapt resource value: 0x7F070155
			public const int txtSelectablePropertyName = 2131296597;
			
			// aapt resource value: 0x7F070119
			public const int txtShowTitle = 2131296537;
			
			// aapt resource value: 0x7F07015F
			public const int txtSortItemsTitle = 2131296607;
			
			// aapt resource value: 0x7F07008F
			public const int txtSubitemId = 2131296399;
			
			// aapt resource value: 0x7F070153
			public const int txtTabText = 2131296595;
			
			// aapt resource value: 0x7F07008B
			public const int txtTitle = 2131296395;
			
			// aapt resource value: 0x7F0700C3
			public const int txtValue = 2131296451;
			
			// aapt resource value: 0x7F0700AE
			public const int txtValueDisplayName = 2131296430;
			
			// aapt resource value: 0x7F07002D
			public const int uniform = 2131296301;
			
			// aapt resource value: 0x7F070009
			public const int up = 2131296265;
			
			// aapt resource value: 0x7F070026
			public const int useLogo = 2131296294;
			
			// aapt resource value: 0x7F070117
			public const int viewPager = 2131296535;
			
			// aapt resource value: 0x7F070108
			public const int viewPagerSortOptions = 2131296520;
			
			// aapt resource value: 0x7F070016
			public const int view_offset_helper = 2131296278;
			
			// aapt resource value: 0x7F07017B
			public const int visible = 2131296635;
			
			// aapt resource value: 0x7F070174
			public const int vpTips = 2131296628;
			
			// aapt resource value: 0x7F070130
			public const int whiteLine = 2131296560;
			
			// aapt resource value: 0x7F07003C
			public const int withText = 2131296316;
			
			// aapt resource value: 0x7F07002E
			public const int wrap_content = 2131296302;
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7F0B0000
			public const int abc_config_activityDefaultDur = 2131558400;
			
			// aapt resource value: 0x7F0B0001
			public const int abc_config_activityShortDur = 2131558401;
			
			// aapt resource value: 0x7F0B0005
			public const int app_bar_elevation_anim_duration = 2131558405;
			
			// aapt resource value: 0x7F0B0006
			public const int bottom_sheet_slide_duration = 2131558406;
			
			// aapt resource value: 0x7F0B0002
			public const int cancel_button_image_alpha = 2131558402;
			
			// aapt resource value: 0x7F0B0003
			public const int config_tooltipAnimTime = 2131558403;
			
			// aapt resource value: 0x7F0B0004
			public const int design_snackbar_text_max_lines = 2131558404;
			
			// aapt resource value: 0x7F0B0007
			public const int hide_password_duration = 2131558407;
			
			// aapt resource value: 0x7F0B0008
			public const int show_password_duration = 2131558408;
			
			// aapt resource value: 0x7F0B0009
			public const int status_bar_notification_info_maxnum = 2131558409;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7F030000
			public const int abc_action_bar_title_item = 2130903040;
			
			// aapt resource value: 0x7F030001
			public const int abc_action_bar_up_container = 2130903041;
			
			// aapt resource value: 0x7F030002
			public const int abc_action_menu_item_layout = 2130903042;
			
			// aapt resource value: 0x7F030003
			public const int abc_action_menu_layout = 2130903043;
			
			// aapt resource value: 0x7F030004
			public const int abc_action_mode_bar = 2130903044;
			
			// aapt resource value: 0x7F030005
			public const int abc_action_mode_close_item_material = 2130903045;
			
			// aapt resource value: 0x7F030006
			public const int abc_activity_chooser_view = 2130903046;
			
			// aapt resource value: 0x7F030007
			public const int abc_activity_chooser_view_list_item = 2130903047;
			
			// aapt resource value: 0x7F030008
			public const int abc_alert_dialog_button_bar_material = 2130903048;
			
			// aapt resource value: 0x7F030009
			public const int abc_alert_dialog_material = 2130903049;
			
			// aapt resource value: 0x7F03000A
			public const int abc_alert_dialog_title_material = 2130903050;
			
			// aapt resource value: 0x7F03000B
			public const int abc_dialog_title_material = 2130903051;
			
			// aapt resource value: 0x7F03000C
			public const int abc_expanded_menu_layout = 2130903052;
			
			// aapt resource value: 0x7F03000D
			public const int abc_list_menu_item_checkbox = 2130903053;
			
			// aapt resource value: 0x7F03000E
			public const int abc_list_menu_item_icon = 2130903054;
			
			// aapt resource value: 0x7F03000F
			public const int abc_list_menu_item_layout = 2130903055;
			
			// aapt resource value: 0x7F030010
			public const int abc_list_menu_item_radio = 2130903056;
			
			// aapt resource value: 0x7F030011
			public const int abc_popup_menu_header_item_layout = 2130903057;
			
			// aapt resource value: 0x7F030012
			public const int abc_popup_menu_item_layout = 2130903058;
			
			// aapt resource value: 0x7F030013
			public const int abc_screen_content_include = 2130903059;
			
			// aapt resource value: 0x7F030014
			public const int abc_screen_simple = 2130903060;
			
			// aapt resource value: 0x7F030015
			public const int abc_screen_simple_overlay_action_mode = 2130903061;
			
			// aapt resource value: 0x7F030016
			public const int abc_screen_toolbar = 2130903062;
			
			// aapt resource value: 0x7F030017
			public const int abc_search_dropdown_item_icons_2line = 2130903063;
			
			// aapt resource value: 0x7F030018
			public const int abc_search_view = 2130903064;
			
			// aapt resource value: 0x7F030019
			public const int abc_select_dialog_material = 2130903065;
			
			// aapt resource value: 0x7F03001A
			public const int AddSubitemDialogView = 2130903066;
			
			// aapt resource value: 0x7F03001B
			public const int BluetoothDeviceListItemView = 2130903067;
			
			// aapt resource value: 0x7F03001C
			public const int BluetoothDeviceSelectorDialogView = 2130903068;
			
			// aapt resource value: 0x7F03001D
			public const int BluetoothDeviceTestView = 2130903069;
			
			// aapt resource value: 0x7F03001E
			public const int ConfigurationView = 2130903070;
			
			// aapt resource value: 0x7F03001F
			public const int DefaultPropertyValueDisplayItem = 2130903071;
			
			// aapt resource value: 0x7F030020
			public const int DefaultPropertyValueRecyclerViewItem = 2130903072;
			
			// aapt resource value: 0x7F030021
			public const int DefaultPropertyValuesDialog = 2130903073;
			
			// aapt resource value: 0x7F030022
			public const int design_bottom_navigation_item = 2130903074;
			
			// aapt resource value: 0x7F030023
			public const int design_bottom_sheet_dialog = 2130903075;
			
			// aapt resource value: 0x7F030024
			public const int design_layout_snackbar = 2130903076;
			
			// aapt resource value: 0x7F030025
			public const int design_layout_snackbar_include = 2130903077;
			
			// aapt resource value: 0x7F030026
			public const int design_layout_tab_icon = 2130903078;
			
			// aapt resource value: 0x7F030027
			public const int design_layout_tab_text = 2130903079;
			
			// aapt resource value: 0x7F030028
			public const int design_menu_item_action_area = 2130903080;
			
			// aapt resource value: 0x7F030029
			public const int design_navigation_item = 2130903081;
			
			// aapt resource value: 0x7F03002A
			public const int design_navigation_item_header = 2130903082;
			
			// aapt resource value: 0x7F03002B
			public const int design_navigation_item_separator = 2130903083;
			
			// aapt resource value: 0x7F03002C
			public const int design_navigation_item_subheader = 2130903084;
			
			// aapt resource value: 0x7F03002D
			public const int design_navigation_menu = 2130903085;
			
			// aapt resource value: 0x7F03002E
			public const int design_navigation_menu_item = 2130903086;
			
			// aapt resource value: 0x7F03002F
			public const int design_text_input_password_icon = 2130903087;
			
			// aapt resource value: 0x7F030030
			public const int FullScreenImageView = 2130903088;
			
			// aapt resource value: 0x7F030031
			public const int ItemInfoDialog = 2130903089;
			
			// aapt resource value: 0x7F030032
			public const int ItemInfoListItemView = 2130903090;
			
			// aapt resource value: 0x7F030033
			public const int ItemSelectionDialogView = 2130903091;
			
			// aapt resource value: 0x7F030034
			public const int LoginView = 2130903092;
			
			// aapt resource value: 0x7F030035
			public const int notification_action = 2130903093;
			
			// aapt resource value: 0x7F030036
			public const int notification_action_tombstone = 2130903094;
			
			// aapt resource value: 0x7F030037
			public const int notification_media_action = 2130903095;
			
			// aapt resource value: 0x7F030038
			public const int notification_media_cancel_action = 2130903096;
			
			// aapt resource value: 0x7F030039
			public const int notification_template_big_media = 2130903097;
			
			// aapt resource value: 0x7F03003A
			public const int notification_template_big_media_custom = 2130903098;
			
			// aapt resource value: 0x7F03003B
			public const int notification_template_big_media_narrow = 2130903099;
			
			// aapt resource value: 0x7F03003C
			public const int notification_template_big_media_narrow_custom = 2130903100;
			
			// aapt resource value: 0x7F03003D
			public const int notification_template_custom_big = 2130903101;
			
			// aapt resource value: 0x7F03003E
			public const int notification_template_icon_group = 2130903102;
			
			// aapt resource value: 0x7F03003F
			public const int notification_template_lines_media = 2130903103;
			
			// aapt resource value: 0x7F030040
			public const int notification_template_media = 2130903104;
			
			// aapt resource value: 0x7F030041
			public const int notification_template_media_custom = 2130903105;
			
			// aapt resource value: 0x7F030042
			public const int notification_template_part_chronometer = 2130903106;
			
			// aapt resource value: 0x7F030043
			public const int notification_template_part_time = 2130903107;
			
			// aapt resource value: 0x7F030044
			public const int OberservationPropertiesListItemView = 2130903108;
			
			// aapt resource value: 0x7F030045
			public const int ObservationActionBarTitleView = 2130903109;
			
			// aapt resource value: 0x7F030046
			public const int ObservationDetailsView = 2130903110;
			
			// aapt resource value: 0x7F030047
			public const int ObservationItemNavigationView = 2130903111;
			
			// aapt resource value: 0x7F030048
			public const int ObservationItemsListItemView = 2130903112;
			
			// aapt resource value: 0x7F030049
			public const int ObservationItemsView = 2130903113;
			
			// aapt resource value: 0x7F03004A
			public const int ObservationOverviewItemsValueView = 2130903114;
			
			// aapt resource value: 0x7F03004B
			public const int ObservationOverviewItemView = 2130903115;
			
			// aapt resource value: 0x7F03004C
			public const int ObservationOverviewRefineDialogView = 2130903116;
			
			// aapt resource value: 0x7F03004D
			public const int ObservationOverviewValuesView = 2130903117;
			
			// aapt resource value: 0x7F03004E
			public const int ObservationOverviewView = 2130903118;
			
			// aapt resource value: 0x7F03004F
			public const int ObservationPropertiesView = 2130903119;
			
			// aapt resource value: 0x7F030050
			public const int ObservationSettingsView = 2130903120;
			
			// aapt resource value: 0x7F030051
			public const int ObservationView = 2130903121;
			
			// aapt resource value: 0x7F030052
			public const int ObservationViewFixedPane = 2130903122;
			
			// aapt resource value: 0x7F030053
			public const int PhotoThumbnailTitleView = 2130903123;
			
			// aapt resource value: 0x7F030054
			public const int PhotoThumbnailView = 2130903124;
			
			// aapt resource value: 0x7F030055
			public const int PhotoViewAddFromGalleryPlaceholder = 2130903125;
			
			// aapt resource value: 0x7F030056
			public const int PhotoViewAddImageListItem = 2130903126;
			
			// aapt resource value: 0x7F030057
			public const int PropertyDatetimeView = 2130903127;
			
			// aapt resource value: 0x7F030058
			public const int PropertyDecimalView = 2130903128;
			
			// aapt resource value: 0x7F030059
			public const int PropertyIntegerView = 2130903129;
			
			// aapt resource value: 0x7F03005A
			public const int PropertyListItemView = 2130903130;
			
			// aapt resource value: 0x7F03005B
			public const int PropertyListView = 2130903131;
			
			// aapt resource value: 0x7F03005C
			public const int PropertyPhotoView = 2130903132;
			
			// aapt resource value: 0x7F03005D
			public const int PropertyStringView = 2130903133;
			
			// aapt resource value: 0x7F03005E
			public const int PropertyView = 2130903134;
			
			// aapt resource value: 0x7F03005F
			public const int PropertyViewFragmentDialog = 2130903135;
			
			// aapt resource value: 0x7F030060
			public const int ReadOnlyPropertyView = 2130903136;
			
			// aapt resource value: 0x7F030061
			public const int RefineDialogTab = 2130903137;
			
			// aapt resource value: 0x7F030062
			public const int RefineSelectablePropertyListItemView = 2130903138;
			
			// aapt resource value: 0x7F030063
			public const int RefineSelectPropertiesFragment = 2130903139;
			
			// aapt resource value: 0x7F030064
			public const int RefineSortView = 2130903140;
			
			// aapt resource value: 0x7F030065
			public const int select_dialog_item_material = 2130903141;
			
			// aapt resource value: 0x7F030066
			public const int select_dialog_multichoice_material = 2130903142;
			
			// aapt resource value: 0x7F030067
			public const int select_dialog_singlechoice_material = 2130903143;
			
			// aapt resource value: 0x7F030068
			public const int SheetOverviewListItemView = 2130903144;
			
			// aapt resource value: 0x7F030069
			public const int SheetOverviewView = 2130903145;
			
			// aapt resource value: 0x7F03006A
			public const int support_simple_spinner_dropdown_item = 2130903146;
			
			// aapt resource value: 0x7F03006B
			public const int TipsView = 2130903147;
			
			// aapt resource value: 0x7F03006C
			public const int TipView = 2130903148;
			
			// aapt resource value: 0x7F03006D
			public const int toolbar = 2130903149;
			
			// aapt resource value: 0x7F03006E
			public const int tooltip = 2130903150;
			
			// aapt resource value: 0x7F03006F
			public const int ViewLogView = 2130903151;
			
			// aapt resource value: 0x7F030070
			public const int zxingscanneractivitylayout = 2130903152;
			
			// aapt resource value: 0x7F030071
			public const int zxingscannerfragmentlayout = 2130903153;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7F0C0000
			public const int CABSheetOverview = 2131689472;
			
			// aapt resource value: 0x7F0C0001
			public const int SearchMenu = 2131689473;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7F0A0029
			public const int ApplicationName = 2131165225;
			
			// aapt resource value: 0x7F0A0028
			public const int Hello = 2131165224;
			
			// aapt resource value: 0x7F0A002D
			public const int Login_Error_UnableToSignIn = 2131165229;
			
			// aapt resource value: 0x7F0A002E
			public const int Login_Error_WrongUsernameOrPassword = 2131165230;
			
			// aapt resource value: 0x7F0A002C
			public const int Login_Password_Label = 2131165228;
			
			// aapt resource value: 0x7F0A002F
			public const int Login_Submit = 2131165231;
			
			// aapt resource value: 0x7F0A002A
			public const int Login_Title = 2131165226;
			
			// aapt resource value: 0x7F0A002B
			public const int Login_Username_Label = 2131165227;
			
			// aapt resource value: 0x7F0A0071
			public const int Property_Datetime_Clear = 2131165297;
			
			// aapt resource value: 0x7F0A0070
			public const int Property_Datetime_Hint = 2131165296;
			
			// aapt resource value: 0x7F0A0072
			public const int Property_Datetime_Set = 2131165298;
			
			// aapt resource value: 0x7F0A006E
			public const int Property_Decimal_Hint = 2131165294;
			
			// aapt resource value: 0x7F0A006D
			public const int Property_Integer_Hint = 2131165293;
			
			// aapt resource value: 0x7F0A006F
			public const int Property_String_Hint = 2131165295;
			
			// aapt resource value: 0x7F0A0067
			public const int SheetOverview_SheetId = 2131165287;
			
			// aapt resource value: 0x7F0A0068
			public const int SheetOverview_SheetName = 2131165288;
			
			// aapt resource value: 0x7F0A006B
			public const int SheetOverviewMenu_DeleteSheets = 2131165291;
			
			// aapt resource value: 0x7F0A006C
			public const int SheetOverviewMenu_SignOff = 2131165292;
			
			// aapt resource value: 0x7F0A0069
			public const int SheetOverviewMenu_Synchronize = 2131165289;
			
			// aapt resource value: 0x7F0A006A
			public const int SheetOverviewMenu_Synchronize_NoConnection = 2131165290;
			
			// aapt resource value: 0x7F0A0001
			public const int abc_action_bar_home_description = 2131165185;
			
			// aapt resource value: 0x7F0A0002
			public const int abc_action_bar_up_description = 2131165186;
			
			// aapt resource value: 0x7F0A0003
			public const int abc_action_menu_overflow_description = 2131165187;
			
			// aapt resource value: 0x7F0A0004
			public const int abc_action_mode_done = 2131165188;
			
			// aapt resource value: 0x7F0A0005
			public const int abc_activity_chooser_view_see_all = 2131165189;
			
			// aapt resource value: 0x7F0A0006
			public const int abc_activitychooserview_choose_application = 2131165190;
			
			// aapt resource value: 0x7F0A0007
			public const int abc_capital_off = 2131165191;
			
			// aapt resource value: 0x7F0A0008
			public const int abc_capital_on = 2131165192;
			
			// aapt resource value: 0x7F0A0013
			public const int abc_font_family_body_1_material = 2131165203;
			
			// aapt resource value: 0x7F0A0014
			public const int abc_font_family_body_2_material = 2131165204;
			
			// aapt resource value: 0x7F0A0015
			public const int abc_font_family_button_material = 2131165205;
			
			// aapt resource value: 0x7F0A0016
			public const int abc_font_family_caption_material = 2131165206;
			
			// aapt resource value: 0x7F0A0017
			public const int abc_font_family_display_1_material = 2131165207;
			
			// aapt resource value: 0x7F0A0018
			public const int abc_font_family_display_2_material = 2131165208;
			
			// aapt resource value: 0x7F0A0019
			public const int abc_font_family_display_3_material = 2131165209;
			
			// aapt resource value: 0x7F0A001A
			public const int abc_font_family_display_4_material = 2131165210;
			
			// aapt resource value: 0x7F0A001B
			public const int abc_font_family_headline_material = 2131165211;
			
			// aapt resource value: 0x7F0A001C
			public const int abc_font_family_menu_material = 2131165212;
			
			// aapt resource value: 0x7F0A001D
			public const int abc_font_family_subhead_material = 2131165213;
			
			// aapt resource value: 0x7F0A001E
			public const int abc_font_family_title_material = 2131165214;
			
			// aapt resource value: 0x7F0A0009
			public const int abc_search_hint = 2131165193;
			
			// aapt resource value: 0x7F0A000A
			public const int abc_searchview_description_clear = 2131165194;
			
			// aapt resource value: 0x7F0A000B
			public const int abc_searchview_description_query = 2131165195;
			
			// aapt resource value: 0x7F0A000C
			public const int abc_searchview_description_search = 2131165196;
			
			// aapt resource value: 0x7F0A000D
			public const int abc_searchview_description_submit = 2131165197;
			
			// aapt resource value: 0x7F0A000E
			public const int abc_searchview_description_voice = 2131165198;
			
			// aapt resource value: 0x7F0A000F
			public const int abc_shareactionprovider_share_with = 2131165199;
			
			// aapt resource value: 0x7F0A0010
			public const int abc_shareactionprovider_share_with_application = 2131165200;
			
			// aapt resource value: 0x7F0A0011
			public const int abc_toolbar_collapse_description = 2131165201;
			
			// aapt resource value: 0x7F0A0000
			public const int app_name = 2131165184;
			
			// aapt resource value: 0x7F0A001F
			public const int appbar_scrolling_view_behavior = 2131165215;
			
			// aapt resource value: 0x7F0A0020
			public const int bottom_sheet_behavior = 2131165216;
			
			// aapt resource value: 0x7F0A0021
			public const int character_counter_pattern = 2131165217;
			
			// aapt resource value: 0x7F0A0040
			public const int configuration_api_key_default = 2131165248;
			
			// aapt resource value: 0x7F0A003F
			public const int configuration_api_key_dialog_title = 2131165247;
			
			// aapt resource value: 0x7F0A003E
			public const int configuration_api_key_summary = 2131165246;
			
			// aapt resource value: 0x7F0A003D
			public const int configuration_api_key_title = 2131165245;
			
			// aapt resource value: 0x7F0A005C
			public const int configuration_app_info_regcomp_version_summary = 2131165276;
			
			// aapt resource value: 0x7F0A005B
			public const int configuration_app_info_regcomp_version_title = 2131165275;
			
			// aapt resource value: 0x7F0A0053
			public const int configuration_app_info_title = 2131165267;
			
			// aapt resource value: 0x7F0A0055
			public const int configuration_app_info_version_summary = 2131165269;
			
			// aapt resource value: 0x7F0A0054
			public const int configuration_app_info_version_title = 2131165268;
			
			// aapt resource value: 0x7F0A004F
			public const int configuration_bluetooth_endofline_default = 2131165263;
			
			// aapt resource value: 0x7F0A004E
			public const int configuration_bluetooth_endofline_dialog_title = 2131165262;
			
			// aapt resource value: 0x7F0A004D
			public const int configuration_bluetooth_endofline_summary = 2131165261;
			
			// aapt resource value: 0x7F0A004C
			public const int configuration_bluetooth_endofline_title = 2131165260;
			
			// aapt resource value: 0x7F0A0049
			public const int configuration_bluetooth_title = 2131165257;
			
			// aapt resource value: 0x7F0A0034
			public const int configuration_connection_backenduri_default = 2131165236;
			
			// aapt resource value: 0x7F0A0033
			public const int configuration_connection_backenduri_dialog_title = 2131165235;
			
			// aapt resource value: 0x7F0A0032
			public const int configuration_connection_backenduri_summary = 2131165234;
			
			// aapt resource value: 0x7F0A0031
			public const int configuration_connection_backenduri_title = 2131165233;
			
			// aapt resource value: 0x7F0A0038
			public const int configuration_connection_max_nr_pv_upload_default = 2131165240;
			
			// aapt resource value: 0x7F0A0037
			public const int configuration_connection_max_nr_pv_upload_dialog_title = 2131165239;
			
			// aapt resource value: 0x7F0A0036
			public const int configuration_connection_max_nr_pv_upload_summary = 2131165238;
			
			// aapt resource value: 0x7F0A0035
			public const int configuration_connection_max_nr_pv_upload_title = 2131165237;
			
			// aapt resource value: 0x7F0A003C
			public const int configuration_connection_timeout_default = 2131165244;
			
			// aapt resource value: 0x7F0A003B
			public const int configuration_connection_timeout_dialog_title = 2131165243;
			
			// aapt resource value: 0x7F0A003A
			public const int configuration_connection_timeout_summary = 2131165242;
			
			// aapt resource value: 0x7F0A0039
			public const int configuration_connection_timeout_title = 2131165241;
			
			// aapt resource value: 0x7F0A0030
			public const int configuration_connection_title = 2131165232;
			
			// aapt resource value: 0x7F0A0052
			public const int configuration_database_backup_summary = 2131165266;
			
			// aapt resource value: 0x7F0A0051
			public const int configuration_database_backup_title = 2131165265;
			
			// aapt resource value: 0x7F0A0050
			public const int configuration_database_title = 2131165264;
			
			// aapt resource value: 0x7F0A005A
			public const int configuration_event_log_summary = 2131165274;
			
			// aapt resource value: 0x7F0A0059
			public const int configuration_event_log_title = 2131165273;
			
			// aapt resource value: 0x7F0A0043
			public const int configuration_image_compression_summary = 2131165251;
			
			// aapt resource value: 0x7F0A0042
			public const int configuration_image_compression_title = 2131165250;
			
			// aapt resource value: 0x7F0A0041
			public const int configuration_image_title = 2131165249;
			
			// aapt resource value: 0x7F0A0058
			public const int configuration_logs_title = 2131165272;
			
			// aapt resource value: 0x7F0A0048
			public const int configuration_min_property_view_width_default = 2131165256;
			
			// aapt resource value: 0x7F0A0047
			public const int configuration_min_property_view_width_summary = 2131165255;
			
			// aapt resource value: 0x7F0A0046
			public const int configuration_min_property_view_width_title = 2131165254;
			
			// aapt resource value: 0x7F0A0061
			public const int configuration_obervation_show_codetable_filter_default = 2131165281;
			
			// aapt resource value: 0x7F0A0060
			public const int configuration_obervation_show_codetable_filter_dialog_title = 2131165280;
			
			// aapt resource value: 0x7F0A005F
			public const int configuration_obervation_show_codetable_filter_summary = 2131165279;
			
			// aapt resource value: 0x7F0A005E
			public const int configuration_obervation_show_codetable_filter_title = 2131165278;
			
			// aapt resource value: 0x7F0A005D
			public const int configuration_obervation_title = 2131165277;
			
			// aapt resource value: 0x7F0A0063
			public const int configuration_scan_intent_action = 2131165283;
			
			// aapt resource value: 0x7F0A0064
			public const int configuration_scan_intent_action_default = 2131165284;
			
			// aapt resource value: 0x7F0A0065
			public const int configuration_scan_intent_extra_barcode_name = 2131165285;
			
			// aapt resource value: 0x7F0A0066
			public const int configuration_scan_intent_extra_barcode_name_default = 2131165286;
			
			// aapt resource value: 0x7F0A0062
			public const int configuration_scan_intent_title = 2131165282;
			
			// aapt resource value: 0x7F0A0045
			public const int configuration_show_defaults_on_sheet_open_summary = 2131165253;
			
			// aapt resource value: 0x7F0A0044
			public const int configuration_show_defaults_on_sheet_open_title = 2131165252;
			
			// aapt resource value: 0x7F0A004B
			public const int configuration_test_bluetooth_device_summary = 2131165259;
			
			// aapt resource value: 0x7F0A004A
			public const int configuration_test_bluetooth_device_title = 2131165258;
			
			// aapt resource value: 0x7F0A0056
			public const int configuration_whats_new = 2131165270;
			
			// aapt resource value: 0x7F0A0057
			public const int configuration_whats_new_summary = 2131165271;
			
			// aapt resource value: 0x7F0A0073
			public const int drawer_close = 2131165299;
			
			// aapt resource value: 0x7F0A0074
			public const int drawer_open = 2131165300;
			
			// aapt resource value: 0x7F0A0022
			public const int password_toggle_content_description = 2131165218;
			
			// aapt resource value: 0x7F0A0023
			public const int path_password_eye = 2131165219;
			
			// aapt resource value: 0x7F0A0024
			public const int path_password_eye_mask_strike_through = 2131165220;
			
			// aapt resource value: 0x7F0A0025
			public const int path_password_eye_mask_visible = 2131165221;
			
			// aapt resource value: 0x7F0A0026
			public const int path_password_strike_through = 2131165222;
			
			// aapt resource value: 0x7F0A0012
			public const int search_menu_title = 2131165202;
			
			// aapt resource value: 0x7F0A0027
			public const int status_bar_notification_info_overflow = 2131165223;
			
			// aapt resource value: 0x7F070075
			public const int connected = 2131165301;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
			
			// aapt resource value: 0x7F070076
			public const int Login_RememberUsername = 2131165302;
			
			// aapt resource value: 0x7F070077
			public const int Login_Configuration = 2131165303;
			
			// aapt resource value: 0x7F070078
			public const int configuration_scan_for_value_title = 2131165304;
			
			// aapt resource value: 0x7F070079
			public const int configuration_scan_for_value_summary = 2131165305;
			
			// aapt resource value: 0x7F07007A
			public const int Button_Ok = 2131165306;
			
			// aapt resource value: 0x7F07007B
			public const int Button_Cancel = 2131165307;
			
			// aapt resource value: 0x7F07007C
			public const int Button_Save = 2131165308;
			
			// aapt resource value: 0x7F07007D
			public const int Button_Scan = 2131165309;
			
			// aapt resource value: 0x7F07007E
			public const int Button_Clear = 2131165310;
			
			// aapt resource value: 0x7F07007F
			public const int Button_Find = 2131165311;
			
			// aapt resource value: 0x7F070080
			public const int Button_Disconnect = 2131165312;
			
			// aapt resource value: 0x7F070081
			public const int Bluetooth_ScanForValue = 2131165313;
			
			// aapt resource value: 0x7F070082
			public const int AddSubitem_LabelId_Hint = 2131165314;
			
			// aapt resource value: 0x7F070083
			public const int Defaults_Title = 2131165315;
			
			// aapt resource value: 0x7F070084
			public const int Photo_TakePhoto = 2131165316;
			
			// aapt resource value: 0x7F070085
			public const int Photo_AddFromGallery = 2131165317;
			
			// aapt resource value: 0x7F070086
			public const int Photo_NoImage = 2131165318;
			
			// aapt resource value: 0x7F070087
			public const int Refine_Title = 2131165319;
			
			// aapt resource value: 0x7F070088
			public const int Refine_Show = 2131165320;
			
			// aapt resource value: 0x7F070089
			public const int Refine_ShowItems = 2131165321;
			
			// aapt resource value: 0x7F07008A
			public const int Refine_ShowSubitems = 2131165322;
			
			// aapt resource value: 0x7F07008B
			public const int Refine_ShowBoth = 2131165323;
			
			// aapt resource value: 0x7F07008C
			public const int Refine_SelectAll = 2131165324;
			
			// aapt resource value: 0x7F07008D
			public const int Refine_DeselectAll = 2131165325;
			
			// aapt resource value: 0x7F07008E
			public const int Refine_SortTitle = 2131165326;
			
			// aapt resource value: 0x7F07008F
			public const int Refine_Reset = 2131165327;
			
			// aapt resource value: 0x7F070090
			public const int Refine_Sort_HasSubitems = 2131165328;
			
			// aapt resource value: 0x7F070091
			public const int Refine_Sort_NoSubitems = 2131165329;
			
			// aapt resource value: 0x7F070092
			public const int Refine_Sort_Asc = 2131165330;
			
			// aapt resource value: 0x7F070093
			public const int Refine_Sort_Desc = 2131165331;
			
			// aapt resource value: 0x7F070094
			public const int Refine_Sort_HasPhoto = 2131165332;
			
			// aapt resource value: 0x7F070095
			public const int Refine_Sort_NoPhoto = 2131165333;
		}
		
		public partial class Array {
			
			// aapt resource value: 0x7F050000
			public const int configuration_connection_timeout_dialog_entries = 2131034112;
			
			// aapt resource value: 0x7F050001
			public const int configuration_connection_timeout_dialog_entryvalues = 2131034113;
			
			// aapt resource value: 0x7F050002
			public const int configuration_min_property_view_width_titles = 2131034114;
			
			// aapt resource value: 0x7F050003
			public const int configuration_min_property_view_width_values = 2131034115;
			
			static Array() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7F060000
			public const int background_color = 2131099648;
			
			// aapt resource value: 0x7F060001
			public const int background_color_darker = 2131099649;
			
			// aapt resource value: 0x7F060002
			public const int black = 2131099650;
			
			// aapt resource value: 0x7F060003
			public const int blue_focus = 2131099651;
			
			// aapt resource value: 0x7F060004
			public const int codetable_highlight = 2131099652;
			
			// aapt resource value: 0x7F060005
			public const int codetable_normal = 2131099653;
			
			// aapt resource value: 0x7F060006
			public const int default_text_color = 2131099654;
			
			// aapt resource value: 0x7F060007
			public const int defaults_active = 2131099655;
			
			// aapt resource value: 0x7F060008
			public const int itemlist_highlight_background = 2131099656;
			
			// aapt resource value: 0x7F060009
			public const int lightblack = 2131099657;
			
			// aapt resource value: 0x7F06000A
			public const int red = 2131099658;
			
			// aapt resource value: 0x7F06000B
			public const int white = 2131099659;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7F080000
			public const int button_selector = 2131230720;
			
			// aapt resource value: 0x7F080001
			public const int ic_action_search = 2131230721;
			
			// aapt resource value: 0x7F080002
			public const int ic_sync = 2131230722;
			
			// aapt resource value: 0x7F080003
			public const int item_background_selector = 2131230723;
			
			// aapt resource value: 0x7F080004
			public const int item_background_selector_subitem = 2131230724;
			
			// aapt resource value: 0x7F080005
			public const int obsapi_edittext_error = 2131230725;
			
			// aapt resource value: 0x7F080006
			public const int obsapi_photo_indicator = 2131230726;
			
			// aapt resource value: 0x7F080007
			public const int obsapi_photo_indicator_grey = 2131230727;
			
			// aapt resource value: 0x7F080008
			public const int placeholder = 2131230728;
			
			// aapt resource value: 0x7F080009
			public const int tip_bluetooth = 2131230729;
			
			// aapt resource value: 0x7F08000A
			public const int tip_photos = 2131230730;
			
			// aapt resource value: 0x7F08000B
			public const int tip_refine = 2131230731;
			
			// aapt resource value: 0x7F08000C
			public const int tip_sync = 2131230732;
			
			// aapt resource value: 0x7F08000D
			public const int login_background = 2131230733;
			
			// aapt resource value: 0x7F08000E
			public const int login_logo = 2131230734;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7F100000
			public const int preferences = 2131755008;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
