[assembly: global::Android.Runtime.ResourceDesignerAttribute("syreFen.Droid.Resource", IsApplication=true)]

// Kept by hand beside the resources, as Xamarin projects commit it: every name here has its resource file or entry.
namespace syreFen.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int imageHeight = 0x7f010000;
            public const int imageResource = 0x7f010001;
            public const int imageTint = 0x7f010002;
            public const int imageWidth = 0x7f010003;
        }

        public partial class Color
        {
            public const int accent = 0x7f040000;
            public const int button_default = 0x7f040001;
            public const int button_selected = 0x7f040002;
        }

        public partial class Drawable
        {
            public const int en_nordano_awd_advanced = 0x7f060000;
            public const int en_nordano_rwd_advanced = 0x7f060001;
        }

        public partial class Id
        {
            public const int awd = 0x7f070000;
            public const int back_to_home = 0x7f070001;
            public const int base_fragment_container = 0x7f070002;
            public const int button1 = 0x7f070003;
            public const int button2 = 0x7f070004;
            public const int car = 0x7f070005;
            public const int car_engine = 0x7f070006;
            public const int car_model = 0x7f070007;
            public const int car_transmission = 0x7f070008;
            public const int cars_list = 0x7f070009;
            public const int connect = 0x7f07000a;
            public const int connection_help = 0x7f07000b;
            public const int connection_okay = 0x7f07000c;
            public const int continue_button = 0x7f07000d;
            public const int dtc_close = 0x7f07000e;
            public const int dtc_list = 0x7f07000f;
            public const int dtc_message = 0x7f070010;
            public const int email_input = 0x7f070011;
            public const int flash_awd_button = 0x7f070012;
            public const int flash_details_series = 0x7f070013;
            public const int flash_fault_memory_layout = 0x7f070014;
            public const int flash_progress_bar = 0x7f070015;
            public const int flash_rwd_button = 0x7f070016;
            public const int flash_snow_button = 0x7f070017;
            public const int flash_track_button = 0x7f070018;
            public const int flashDetailsCodingBackup = 0x7f070019;
            public const int flashDetailsEngine = 0x7f07001a;
            public const int flashDetailsMode = 0x7f07001b;
            public const int flashDetailsModel = 0x7f07001c;
            public const int flashDetailsModification = 0x7f07001d;
            public const int flashDetailsSoftware = 0x7f07001e;
            public const int flashDetailsStatus = 0x7f07001f;
            public const int flashDetailsVehicle = 0x7f070020;
            public const int flashDetailsVIN = 0x7f070021;
            public const int forgotten_password = 0x7f070022;
            public const int incompatible_okay_button = 0x7f070023;
            public const int internet = 0x7f070024;
            public const int login = 0x7f070025;
            public const int login_request = 0x7f070026;
            public const int login_signup = 0x7f070027;
            public const int login_status = 0x7f070028;
            public const int main_container = 0x7f070029;
            public const int mode = 0x7f07002a;
            public const int okay_button = 0x7f07002b;
            public const int password_input = 0x7f07002c;
            public const int progress = 0x7f07002d;
            public const int progress_text = 0x7f07002e;
            public const int purchase_back = 0x7f07002f;
            public const int purchase_buy = 0x7f070030;
            public const int purchase_model = 0x7f070031;
            public const int purchase_price = 0x7f070032;
            public const int purchase_redeem = 0x7f070033;
            public const int purchase_signin = 0x7f070034;
            public const int purchase_status = 0x7f070035;
            public const int purchase_vin = 0x7f070036;
            public const int redeem_okay = 0x7f070037;
            public const int region = 0x7f070038;
            public const int return_to_purchase = 0x7f070039;
            public const int savedvehicles = 0x7f07003a;
            public const int series_label = 0x7f07003b;
            public const int statusmessage = 0x7f07003c;
            public const int sw_date = 0x7f07003d;
            public const int toggle = 0x7f07003e;
            public const int toolbar = 0x7f07003f;
            public const int toolbuttons = 0x7f070040;
            public const int tooldescription = 0x7f070041;
            public const int tools_list = 0x7f070042;
            public const int tooltitle = 0x7f070043;
            public const int update = 0x7f070044;
            public const int updatenotice = 0x7f070045;
            public const int vin = 0x7f070046;
        }

        public partial class Layout
        {
            public const int activity_dtc = 0x7f090000;
            public const int activity_main = 0x7f090001;
            public const int base_fragment = 0x7f090002;
            public const int cars_list = 0x7f090003;
            public const int cars_list_row = 0x7f090004;
            public const int flash_fragment = 0x7f090005;
            public const int fragment_connection = 0x7f090006;
            public const int fragment_different = 0x7f090007;
            public const int fragment_missing_coding = 0x7f090008;
            public const int fragment_purchase = 0x7f090009;
            public const int fragment_purchase_success = 0x7f09000a;
            public const int incompatible_fragment = 0x7f09000b;
            public const int LLogin = 0x7f09000c;
            public const int LRedeemed = 0x7f09000d;
            public const int tools_list = 0x7f09000e;
            public const int tools_list_row = 0x7f09000f;
        }

        public partial class String
        {
            public const int app_name = 0x7f0c0000;
            public const int clearingdtc = 0x7f0c0001;
            public const int connection_help = 0x7f0c0002;
            public const int connecttovehicle = 0x7f0c0003;
            public const int dtccleared = 0x7f0c0004;
            public const int dtccleareerror = 0x7f0c0005;
            public const int enet_address = 0x7f0c0006;
            public const int error_no_internet = 0x7f0c0007;
            public const int error_no_internet_detail = 0x7f0c0008;
            public const int FSeries = 0x7f0c0009;
            public const int msg_SeriesF = 0x7f0c000a;
            public const int nolicense = 0x7f0c000b;
            public const int ok = 0x7f0c000c;
            public const int pleaseconnecttoyourvehicle = 0x7f0c000d;
            public const int retry = 0x7f0c000e;
            public const int server_url = 0x7f0c000f;
            public const int wifi_adapter = 0x7f0c0010;
            public const int yoursavedvehicles = 0x7f0c0011;
        }

        public partial class Styleable
        {
            public static int[] IconImageView = new int[] { Attribute.imageHeight, Attribute.imageResource, Attribute.imageTint, Attribute.imageWidth };
            public const int IconImageView_imageHeight = 0;
            public const int IconImageView_imageResource = 1;
            public const int IconImageView_imageTint = 2;
            public const int IconImageView_imageWidth = 3;
        }

        public partial class Xml
        {
            public const int device_filter = 0x7f0e0000;
        }
    }
}
