// Resource ids of the UI library (NORVEVIA.ObservationApi.Client.UI.Droid), as Xamarin's resource
// designer of a library would hold them: the names this library's code uses, with the values that
// the app's designer (QuaviNor.Droid.Resource) gives them. The Android stand-in maps ids to
// names through these classes and reads the resources from Resources/ (embedded in this assembly).
namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    public partial class Resource
    {
        public partial class Array
        {
            public const int configuration_connection_timeout_dialog_entries = 2131034112;
            public const int configuration_connection_timeout_dialog_entryvalues = 2131034113;
            public const int configuration_min_property_view_width_titles = 2131034114;
            public const int configuration_min_property_view_width_values = 2131034115;
        }

        public partial class Color
        {
            public const int background_color = 2131099648;
            public const int background_color_darker = 2131099649;
            public const int black = 2131099650;
            public const int blue_focus = 2131099651;
            public const int codetable_highlight = 2131099652;
            public const int codetable_normal = 2131099653;
            public const int default_text_color = 2131099654;
            public const int defaults_active = 2131099655;
            public const int itemlist_highlight_background = 2131099656;
            public const int lightblack = 2131099657;
            public const int red = 2131099658;
            public const int white = 2131099659;
        }

        public partial class Drawable
        {
            public const int button_selector = 2131230720;
            public const int ic_action_search = 2131230721;
            public const int ic_sync = 2131230722;
            public const int item_background_selector = 2131230723;
            public const int item_background_selector_subitem = 2131230724;
            public const int obsapi_edittext_error = 2131230725;
            public const int obsapi_photo_indicator = 2131230726;
            public const int obsapi_photo_indicator_grey = 2131230727;
            public const int placeholder = 2131230728;
            public const int tip_bluetooth = 2131230729;
            public const int tip_photos = 2131230730;
            public const int tip_refine = 2131230731;
            public const int tip_sync = 2131230732;
        }

        public partial class Id
        {
            public const int action_search = 2131296639;
            public const int actionbarSubtitleView = 2131296491;
            public const int actionbarTitleView = 2131296490;
            public const int bluetoothDeviceRecyclerView = 2131296422;
            public const int btnCancel = 2131296408;
            public const int btnDisconnect = 2131296416;
            public const int btnFind = 2131296528;
            public const int btnOk = 2131296409;
            public const int btnPropertySortAsc = 2131296616;
            public const int btnPropertySortDesc = 2131296617;
            public const int btnPropertySortHasPhoto = 2131296619;
            public const int btnPropertySortHasSubitems = 2131296611;
            public const int btnPropertySortNoPhoto = 2131296620;
            public const int btnPropertySortNoSubitems = 2131296612;
            public const int btnRefine = 2131296508;
            public const int btnResetSortPropertySettings = 2131296608;
            public const int btnSave = 2131296433;
            public const int btnScan = 2131296406;
            public const int btnSearchClear = 2131296576;
            public const int btnSetDefaultPropertyValues = 2131296509;
            public const int btnShowBoth = 2131296541;
            public const int btnShowItems = 2131296539;
            public const int btnShowSubItems = 2131296540;
            public const int checkBox = 2131296621;
            public const int ckbRememberUsername = 2131296463;
            public const int coordinatorParent = 2131296524;
            public const int currentItemDescriptionView = 2131296502;
            public const int currentItemInfo = 2131296498;
            public const int currentItemTextView = 2131296501;
            public const int dateText = 2131296558;
            public const int datetimeClear = 2131296568;
            public const int datetimeValue = 2131296567;
            public const int displayName = 2131296572;
            public const int drawer_layout = 2131296545;
            public const int etSearch = 2131296527;
            public const int etxtDisplayValue = 2131296401;
            public const int etxtLabelId = 2131296405;
            public const int etxtSearch = 2131296575;
            public const int flSortFragment = 2131296542;
            public const int imgAddPhoto = 2131296578;
            public const int imgFullScreenImage = 2131296448;
            public const int imgTipImage = 2131296630;
            public const int itemList = 2131296577;
            public const int itemViewPager = 2131296494;
            public const int lastItemPropertyLine = 2131296599;
            public const int left_drawer = 2131296547;
            public const int llBackgroundFlashCurrentItem = 2131296499;
            public const int llConnectedDevice = 2131296413;
            public const int llContent = 2131296513;
            public const int llCurrentItem = 2131296500;
            public const int llDeselectAllProperties = 2131296603;
            public const int llHeadersContent = 2131296522;
            public const int llItemValuesContent = 2131296512;
            public const int llLeft = 2131296530;
            public const int llMain = 2131296529;
            public const int llPropertyListView = 2131296573;
            public const int llPropertySortOptionsSubitems = 2131296610;
            public const int llScanForValue = 2131296418;
            public const int llSearch = 2131296574;
            public const int llSearchHolder = 2131296507;
            public const int llSelectAllProperties = 2131296601;
            public const int llSelectedItemIndicator = 2131296514;
            public const int llSelectedLine = 2131296596;
            public const int llSubItemScrollViewContent = 2131296397;
            public const int logEntryList = 2131296633;
            public const int loginBackground = 2131296454;
            public const int loginButton = 2131296465;
            public const int loginConfigurationButton = 2131296466;
            public const int loginErrorMessageLabel = 2131296464;
            public const int loginLogo = 2131296457;
            public const int loginPasswordEdit = 2131296461;
            public const int loginUsernameEdit = 2131296460;
            public const int nextButton = 2131296504;
            public const int noConnectionsErrorLabel = 2131296467;
            public const int observationItemsListItemDescription = 2131296506;
            public const int observationItemsListItemDisplayValue = 2131296505;
            public const int pagingTextView = 2131296552;
            public const int photoIndicatorView = 2131296489;
            public const int photoIndicatorViewProperty = 2131296587;
            public const int photoLayout = 2131296590;
            public const int placeholderLayout = 2131296563;
            public const int prevButton = 2131296496;
            public const int progressBar = 2131296562;
            public const int propertyDecimal = 2131296570;
            public const int propertyInteger = 2131296571;
            public const int propertyLabel = 2131296584;
            public const int propertyNameText = 2131296487;
            public const int propertyNotificationText = 2131296569;
            public const int propertyString = 2131296581;
            public const int propertyValue = 2131296591;
            public const int propertyValueText = 2131296488;
            public const int recyclerView = 2131296523;
            public const int recyclerViewExtraInfoValues = 2131296449;
            public const int recyclerViewSelectableProperties = 2131296604;
            public const int rlParent = 2131296626;
            public const int rvItems = 2131296453;
            public const int rvProperties = 2131296432;
            public const int rvThumbnails = 2131296580;
            public const int scrollView = 2131296360;
            public const int sheetListItemDescription = 2131296623;
            public const int sheetListItemDisplayName = 2131296622;
            public const int sheetListView = 2131296625;
            public const int subItemViewPager = 2131296495;
            public const int spnProperties = 2131296614;
            public const int switchShowHide = 2131296598;
            public const int swtScanForValue = 2131296420;
            public const int sync = 2131296638;
            public const int sync_remove = 2131296637;
            public const int tabDots = 2131296627;
            public const int tabItems = 2131296549;
            public const int tabProperties = 2131296550;
            public const int tabRefineItemProperties = 2131296517;
            public const int tabRefineOverviewProperties = 2131296519;
            public const int tabRefineSort = 2131296516;
            public const int tabRefineSubitemProperties = 2131296518;
            public const int thumbnailImage = 2131296561;
            public const int titleLabelItems = 2131296532;
            public const int toolbar = 2131296423;
            public const int tvNumberOfItems = 2131296510;
            public const int tvRefinementOptions = 2131296511;
            public const int txtBluetoothDeviceListItemDescription = 2131296412;
            public const int txtBluetoothDeviceListItemDisplayName = 2131296411;
            public const int txtConnectedDeviceAddress = 2131296415;
            public const int txtConnectedDeviceName = 2131296414;
            public const int txtConnectionStatus = 2131296424;
            public const int txtDefaultPropertyValuePropertyName = 2131296427;
            public const int txtDefaultPropertyValueStringValue = 2131296428;
            public const int txtDeviceListTitle = 2131296421;
            public const int txtDisplayValue = 2131296404;
            public const int txtFullText = 2131296629;
            public const int txtKey = 2131296450;
            public const int txtNoPhotos = 2131296579;
            public const int txtParentDisplayValue = 2131296400;
            public const int txtRemember = 2131296462;
            public const int txtPropertyName = 2131296429;
            public const int txtReadOnlyText = 2131296593;
            public const int txtExplainDefaults = 2131296431;
            public const int txtInfo = 2131296600;
            public const int txtResults = 2131296425;
            public const int txtSelectablePropertyName = 2131296597;
            public const int txtShowTitle = 2131296537;
            public const int txtSortItemsTitle = 2131296607;
            public const int txtSubitemId = 2131296399;
            public const int txtTabText = 2131296595;
            public const int txtTitle = 2131296395;
            public const int txtValue = 2131296451;
            public const int txtValueDisplayName = 2131296430;
            public const int viewPager = 2131296535;
            public const int viewPagerSortOptions = 2131296520;
            public const int vpTips = 2131296628;
        }

        public partial class Layout
        {
            public const int AddSubitemDialogView = 2130903066;
            public const int BluetoothDeviceListItemView = 2130903067;
            public const int BluetoothDeviceSelectorDialogView = 2130903068;
            public const int BluetoothDeviceTestView = 2130903069;
            public const int ConfigurationView = 2130903070;
            public const int DefaultPropertyValueDisplayItem = 2130903071;
            public const int FullScreenImageView = 2130903088;
            public const int DefaultPropertyValueRecyclerViewItem = 2130903072;
            public const int DefaultPropertyValuesDialog = 2130903073;
            public const int ItemInfoDialog = 2130903089;
            public const int ItemInfoListItemView = 2130903090;
            public const int ItemSelectionDialogView = 2130903091;
            public const int LoginView = 2130903092;
            public const int OberservationPropertiesListItemView = 2130903108;
            public const int ObservationActionBarTitleView = 2130903109;
            public const int ObservationDetailsView = 2130903110;
            public const int ObservationItemNavigationView = 2130903111;
            public const int ObservationItemsView = 2130903113;
            public const int ObservationOverviewItemsValueView = 2130903114;
            public const int ObservationOverviewItemView = 2130903115;
            public const int ObservationOverviewRefineDialogView = 2130903116;
            public const int ObservationOverviewValuesView = 2130903117;
            public const int ObservationOverviewView = 2130903118;
            public const int ObservationPropertiesView = 2130903119;
            public const int ObservationView = 2130903121;
            public const int ObservationViewFixedPane = 2130903122;
            public const int ObservationSettingsView = 2130903120;
            public const int PhotoThumbnailTitleView = 2130903123;
            public const int PhotoThumbnailView = 2130903124;
            public const int PhotoViewAddFromGalleryPlaceholder = 2130903125;
            public const int PhotoViewAddImageListItem = 2130903126;
            public const int PropertyDatetimeView = 2130903127;
            public const int PropertyDecimalView = 2130903128;
            public const int PropertyIntegerView = 2130903129;
            public const int PropertyListItemView = 2130903130;
            public const int PropertyListView = 2130903131;
            public const int PropertyPhotoView = 2130903132;
            public const int PropertyStringView = 2130903133;
            public const int PropertyView = 2130903134;
            public const int ReadOnlyPropertyView = 2130903136;
            public const int PropertyViewFragmentDialog = 2130903135;
            public const int RefineDialogTab = 2130903137;
            public const int RefineSelectablePropertyListItemView = 2130903138;
            public const int RefineSelectPropertiesFragment = 2130903139;
            public const int RefineSortView = 2130903140;
            public const int SheetOverviewListItemView = 2130903144;
            public const int SheetOverviewView = 2130903145;
            public const int support_simple_spinner_dropdown_item = 2130903146;
            public const int TipsView = 2130903147;
            public const int TipView = 2130903148;
            public const int ViewLogView = 2130903151;
        }

        public partial class Menu
        {
            public const int CABSheetOverview = 2131689472;
            public const int SearchMenu = 2131689473;
        }

        public partial class String
        {
            public const int configuration_scan_intent_action_default = 2131165284;
            public const int configuration_scan_intent_extra_barcode_name_default = 2131165286;
            public const int connected = 2131165301;
            public const int Login_RememberUsername = 2131165302;
            public const int Login_Configuration = 2131165303;
            public const int configuration_scan_for_value_title = 2131165304;
            public const int configuration_scan_for_value_summary = 2131165305;
            public const int Button_Ok = 2131165306;
            public const int Button_Cancel = 2131165307;
            public const int Button_Save = 2131165308;
            public const int Button_Scan = 2131165309;
            public const int Button_Clear = 2131165310;
            public const int Button_Find = 2131165311;
            public const int Button_Disconnect = 2131165312;
            public const int Bluetooth_ScanForValue = 2131165313;
            public const int AddSubitem_LabelId_Hint = 2131165314;
            public const int Defaults_Title = 2131165315;
            public const int Photo_TakePhoto = 2131165316;
            public const int Photo_AddFromGallery = 2131165317;
            public const int Photo_NoImage = 2131165318;
            public const int Refine_Title = 2131165319;
            public const int Refine_Show = 2131165320;
            public const int Refine_ShowItems = 2131165321;
            public const int Refine_ShowSubitems = 2131165322;
            public const int Refine_ShowBoth = 2131165323;
            public const int Refine_SelectAll = 2131165324;
            public const int Refine_DeselectAll = 2131165325;
            public const int Refine_SortTitle = 2131165326;
            public const int Refine_Reset = 2131165327;
            public const int Refine_Sort_HasSubitems = 2131165328;
            public const int Refine_Sort_NoSubitems = 2131165329;
            public const int Refine_Sort_Asc = 2131165330;
            public const int Refine_Sort_Desc = 2131165331;
            public const int Refine_Sort_HasPhoto = 2131165332;
            public const int Refine_Sort_NoPhoto = 2131165333;
            public const int Login_Error_UnableToSignIn = 2131165229;
            public const int Login_Error_WrongUsernameOrPassword = 2131165230;
        }

        public partial class Xml
        {
            public const int preferences = 2131755008;
        }
    }
}
