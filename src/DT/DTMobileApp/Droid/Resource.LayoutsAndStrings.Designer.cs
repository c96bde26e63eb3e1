namespace GALRALIX.DT.DTMobileApp.Droid {
    using System;
    
    
    /// <summary>
    ///  Resource class
    /// </summary>
    public partial class Resource {
        
        public partial class Layout {
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
            
            public const int abc_action_bar_title_item = 2131427328;
            
            public const int abc_action_bar_up_container = 2131427329;
            
            public const int abc_action_menu_item_layout = 2131427330;
            
            public const int abc_action_menu_layout = 2131427331;
            
            public const int abc_action_mode_bar = 2131427332;
            
            public const int abc_action_mode_close_item_material = 2131427333;
            
            public const int abc_activity_chooser_view = 2131427334;
            
            public const int abc_activity_chooser_view_list_item = 2131427335;
            
            public const int abc_alert_dialog_button_bar_material = 2131427336;
            
            public const int abc_alert_dialog_material = 2131427337;
            
            public const int abc_alert_dialog_title_material = 2131427338;
            
            public const int abc_cascading_menu_item_layout = 2131427339;
            
            public const int abc_dialog_title_material = 2131427340;
            
            public const int abc_expanded_menu_layout = 2131427341;
            
            public const int abc_list_menu_item_checkbox = 2131427342;
            
            public const int abc_list_menu_item_icon = 2131427343;
            
            public const int abc_list_menu_item_layout = 2131427344;
            
            public const int abc_list_menu_item_radio = 2131427345;
            
            public const int abc_popup_menu_header_item_layout = 2131427346;
            
            public const int abc_popup_menu_item_layout = 2131427347;
            
            public const int abc_screen_content_include = 2131427348;
            
            public const int abc_screen_simple = 2131427349;
            
            public const int abc_screen_simple_overlay_action_mode = 2131427350;
            
            public const int abc_screen_toolbar = 2131427351;
            
            public const int abc_search_dropdown_item_icons_2line = 2131427352;
            
            public const int abc_search_view = 2131427353;
            
            public const int abc_select_dialog_material = 2131427354;
            
            public const int abc_tooltip = 2131427355;
            
            public const int androidnativezoomview_scrollbars = 2131427356;
            
            public const int BottomTabLayout = 2131427357;
            
            public const int browser_actions_context_menu_page = 2131427358;
            
            public const int browser_actions_context_menu_row = 2131427359;
            
            public const int calendar_agenda_appointment_view = 2131427360;
            
            public const int calendar_agenda_day_view = 2131427361;
            
            public const int calendar_agenda_month_view = 2131427362;
            
            public const int calendar_agenda_sticky_header_separator = 2131427363;
            
            public const int calendar_agenda_sticky_header_view = 2131427364;
            
            public const int calendar_agenda_week_view = 2131427365;
            
            public const int calendar_all_day_event_view = 2131427366;
            
            public const int calendar_day_event_view = 2131427367;
            
            public const int CameraFragment = 2131427368;
            
            public const int custom_dialog = 2131427369;
            
            public const int data_form_autocomplete_editor = 2131427370;
            
            public const int data_form_checkbox_editor = 2131427371;
            
            public const int data_form_date_editor = 2131427372;
            
            public const int data_form_decimal_editor = 2131427373;
            
            public const int data_form_default_group_layout = 2131427374;
            
            public const int data_form_editor_header_layout_1 = 2131427375;
            
            public const int data_form_editor_header_layout_2 = 2131427376;
            
            public const int data_form_editor_layout_1 = 2131427377;
            
            public const int data_form_editor_layout_2 = 2131427378;
            
            public const int data_form_editor_validation_layout_1 = 2131427379;
            
            public const int data_form_expandable_group_layout = 2131427380;
            
            public const int data_form_group_layout = 2131427381;
            
            public const int data_form_integer_editor = 2131427382;
            
            public const int data_form_linear_layout = 2131427383;
            
            public const int data_form_list_editor = 2131427384;
            
            public const int data_form_list_editor_item = 2131427385;
            
            public const int data_form_number_picker = 2131427386;
            
            public const int data_form_radio_group_editor = 2131427388;
            
            public const int data_form_rad_autocomplete_editor = 2131427387;
            
            public const int data_form_root_layout = 2131427389;
            
            public const int data_form_seek_bar_editor = 2131427390;
            
            public const int data_form_segmented_editor = 2131427391;
            
            public const int data_form_spinner_editor = 2131427392;
            
            public const int data_form_spinner_item = 2131427393;
            
            public const int data_form_switch_editor = 2131427394;
            
            public const int data_form_text_editor = 2131427395;
            
            public const int data_form_text_viewer = 2131427396;
            
            public const int data_form_time_editor = 2131427397;
            
            public const int data_form_toggle_button_editor = 2131427398;
            
            public const int default_tooltip_content = 2131427399;
            
            public const int default_tooltip_ohlc_content = 2131427400;
            
            public const int default_tooltip_scatter_bubble_content = 2131427401;
            
            public const int default_tooltip_scatter_content = 2131427402;
            
            public const int default_trackball_content = 2131427403;
            
            public const int default_trackball_item_content = 2131427404;
            
            public const int design_bottom_navigation_item = 2131427405;
            
            public const int design_bottom_sheet_dialog = 2131427406;
            
            public const int design_layout_snackbar = 2131427407;
            
            public const int design_layout_snackbar_include = 2131427408;
            
            public const int design_layout_tab_icon = 2131427409;
            
            public const int design_layout_tab_text = 2131427410;
            
            public const int design_menu_item_action_area = 2131427411;
            
            public const int design_navigation_item = 2131427412;
            
            public const int design_navigation_item_header = 2131427413;
            
            public const int design_navigation_item_separator = 2131427414;
            
            public const int design_navigation_item_subheader = 2131427415;
            
            public const int design_navigation_menu = 2131427416;
            
            public const int design_navigation_menu_item = 2131427417;
            
            public const int design_text_input_end_icon = 2131427418;
            
            public const int design_text_input_start_icon = 2131427419;
            
            public const int drawer_blur_fade_layer = 2131427420;
            
            public const int FallbackTabbarDoNotUse = 2131427421;
            
            public const int FallbackToolbarDoNotUse = 2131427422;
            
            public const int FlyoutContent = 2131427423;
            
            public const int inline_event = 2131427424;
            
            public const int legend_item_view = 2131427425;
            
            public const int linear_layout = 2131427426;
            
            public const int list_item_text = 2131427427;
            
            public const int mtrl_alert_dialog = 2131427428;
            
            public const int mtrl_alert_dialog_actions = 2131427429;
            
            public const int mtrl_alert_dialog_title = 2131427430;
            
            public const int mtrl_alert_select_dialog_item = 2131427431;
            
            public const int mtrl_alert_select_dialog_multichoice = 2131427432;
            
            public const int mtrl_alert_select_dialog_singlechoice = 2131427433;
            
            public const int mtrl_calendar_day = 2131427434;
            
            public const int mtrl_calendar_days_of_week = 2131427436;
            
            public const int mtrl_calendar_day_of_week = 2131427435;
            
            public const int mtrl_calendar_horizontal = 2131427437;
            
            public const int mtrl_calendar_month = 2131427438;
            
            public const int mtrl_calendar_months = 2131427441;
            
            public const int mtrl_calendar_month_labeled = 2131427439;
            
            public const int mtrl_calendar_month_navigation = 2131427440;
            
            public const int mtrl_calendar_vertical = 2131427442;
            
            public const int mtrl_calendar_year = 2131427443;
            
            public const int mtrl_layout_snackbar = 2131427444;
            
            public const int mtrl_layout_snackbar_include = 2131427445;
            
            public const int mtrl_picker_actions = 2131427446;
            
            public const int mtrl_picker_dialog = 2131427447;
            
            public const int mtrl_picker_fullscreen = 2131427448;
            
            public const int mtrl_picker_header_dialog = 2131427449;
            
            public const int mtrl_picker_header_fullscreen = 2131427450;
            
            public const int mtrl_picker_header_selection_text = 2131427451;
            
            public const int mtrl_picker_header_title_text = 2131427452;
            
            public const int mtrl_picker_header_toggle = 2131427453;
            
            public const int mtrl_picker_text_input_date = 2131427454;
            
            public const int mtrl_picker_text_input_date_range = 2131427455;
            
            public const int navigation_drawer_content = 2131427456;
            
            public const int navigation_item_view = 2131427457;
            
            public const int notification_action = 2131427458;
            
            public const int notification_action_tombstone = 2131427459;
            
            public const int notification_media_action = 2131427460;
            
            public const int notification_media_cancel_action = 2131427461;
            
            public const int notification_template_big_media = 2131427462;
            
            public const int notification_template_big_media_custom = 2131427463;
            
            public const int notification_template_big_media_narrow = 2131427464;
            
            public const int notification_template_big_media_narrow_custom = 2131427465;
            
            public const int notification_template_custom_big = 2131427466;
            
            public const int notification_template_icon_group = 2131427467;
            
            public const int notification_template_lines_media = 2131427468;
            
            public const int notification_template_media = 2131427469;
            
            public const int notification_template_media_custom = 2131427470;
            
            public const int notification_template_part_chronometer = 2131427471;
            
            public const int notification_template_part_time = 2131427472;
            
            public const int number_picker = 2131427473;
            
            public const int ohlc_trackball_item_content = 2131427474;
            
            public const int on_demand_automatic = 2131427475;
            
            public const int on_demand_manual = 2131427476;
            
            public const int popup_event = 2131427477;
            
            public const int radchartbase = 2131427478;
            
            public const int radextendedlistview_scrollbars = 2131427479;
            
            public const int radlegendcontrol = 2131427480;
            
            public const int range_trackball_item_content = 2131427481;
            
            public const int RootLayout = 2131427482;
            
            public const int scrollview_scrollbars = 2131427483;
            
            public const int select_dialog_item_material = 2131427484;
            
            public const int select_dialog_multichoice_material = 2131427485;
            
            public const int select_dialog_singlechoice_material = 2131427486;
            
            public const int ShellContent = 2131427487;
            
            public const int simple_empty_content = 2131427488;
            
            public const int simple_group_header_item = 2131427489;
            
            public const int simple_list_item = 2131427490;
            
            public const int suggestion_item_layout = 2131427491;
            
            public const int support_simple_spinner_dropdown_item = 2131427492;
            
            public const int tab_item_view = 2131427493;
            
            public const int Tabbar = 2131427494;
            
            public const int table_layout = 2131427495;
            
            public const int Tabs = 2131427496;
            
            public const int test_action_chip = 2131427497;
            
            public const int test_design_checkbox = 2131427498;
            
            public const int test_reflow_chipgroup = 2131427499;
            
            public const int test_toolbar = 2131427500;
            
            public const int test_toolbar_custom_background = 2131427501;
            
            public const int test_toolbar_elevation = 2131427502;
            
            public const int test_toolbar_surface = 2131427503;
            
            public const int text_view_with_line_height_from_appearance = 2131427504;
            
            public const int text_view_with_line_height_from_layout = 2131427505;
            
            public const int text_view_with_line_height_from_style = 2131427506;
            
            public const int text_view_with_theme_line_height = 2131427507;
            
            public const int text_view_without_line_height = 2131427508;
            
            public const int Toolbar = 2131427509;
            
            public const int tooltip_container = 2131427510;
            
            public const int trackball_container = 2131427511;
            
            public const int trial_message = 2131427512;
            public const int tabs = 2131427513;
            public const int toolbar = 2131427514;
        }
        
        /// <summary>Resource plurals</summary>
        public partial class Plurals {
            
            static Plurals() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Plurals() {
            }
            
            public const int mtrl_badge_content_description = 2131492864;
        }
        
        /// <summary>Resource raw</summary>
        public partial class Raw {
            
            static Raw() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Raw() {
            }
            
            public const int AlertBeep = 2131558400;
            
            public const int AlertCleared = 2131558401;
            
            public const int AlertCritical = 2131558402;
            
            public const int AlertECG = 2131558403;
            
            public const int AlertEmergency = 2131558404;
            
            public const int AlertHeartBeat = 2131558405;
            
            public const int AlertHigh = 2131558406;
            
            public const int AlertLow = 2131558407;
            
            public const int AlertLowSpO2 = 2131558408;
            
            public const int AlertMedium = 2131558409;
            
            public const int Artifact = 2131558410;
            
            public const int Beep = 2131558411;
            
            public const int Beep1 = 2131558412;
            
            public const int Beep2 = 2131558413;
            
            public const int HighSound = 2131558414;
            
            public const int MediumSound = 2131558415;
            
            public const int ShortSound = 2131558416;
            
            public const int ShortSound1 = 2131558417;
            
            public const int sound1306 = 2131558418;
            
            public const int sound1311 = 2131558419;
            
            public const int sound1312 = 2131558420;
            
            public const int sound1325 = 2131558421;
            
            public const int sound1326 = 2131558422;
            
            public const int sound1327 = 2131558423;
            
            public const int sound1329 = 2131558424;
            
            public const int sound1331 = 2131558425;
            
            public const int sound1332 = 2131558426;
            
            public const int sound1333 = 2131558427;
            
            public const int sound1335 = 2131558428;
            
            public const int sound1339 = 2131558429;
            
            public const int sound1340 = 2131558430;
            
            public const int sound2626 = 2131558431;
            
            public const int sound2627 = 2131558432;
            
            public const int sound2628 = 2131558433;
            
            public const int sound2936 = 2131558434;
            
            public const int sound2937 = 2131558435;
            
            public const int sound3869 = 2131558436;
            
            public const int sound3870 = 2131558437;
            
            public const int sound3871 = 2131558438;
            
            public const int sound3872 = 2131558439;
            
            public const int sound3873 = 2131558440;
            
            public const int sound3963 = 2131558441;
            
            public const int sound3964 = 2131558442;
            
            public const int sound3965 = 2131558443;
            
            public const int sound4098 = 2131558444;
            
            public const int sound4110 = 2131558445;
            
            public const int sound4114 = 2131558446;
            
            public const int sound4583 = 2131558447;
            
            public const int sound4587 = 2131558448;
            
            public const int sound4605 = 2131558449;
            
            public const int sound4607 = 2131558450;
            
            public const int sound4693 = 2131558451;
            
            public const int sound4694 = 2131558452;
            
            public const int sound4695 = 2131558453;
            
            public const int sound4696 = 2131558454;
            
            public const int sound4697 = 2131558455;
            
            public const int sound4699 = 2131558456;
        }
        
        /// <summary>Resource strings</summary>
        public partial class String {
            
            static String() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
            
            public const int abc_action_bar_home_description = 2131623938;
            
            public const int abc_action_bar_up_description = 2131623939;
            
            public const int abc_action_menu_overflow_description = 2131623940;
            
            public const int abc_action_mode_done = 2131623941;
            
            public const int abc_activity_chooser_view_see_all = 2131623942;
            
            public const int abc_activitychooserview_choose_application = 2131623943;
            
            public const int abc_capital_off = 2131623944;
            
            public const int abc_capital_on = 2131623945;
            
            public const int abc_menu_alt_shortcut_label = 2131623946;
            
            public const int abc_menu_ctrl_shortcut_label = 2131623947;
            
            public const int abc_menu_delete_shortcut_label = 2131623948;
            
            public const int abc_menu_enter_shortcut_label = 2131623949;
            
            public const int abc_menu_function_shortcut_label = 2131623950;
            
            public const int abc_menu_meta_shortcut_label = 2131623951;
            
            public const int abc_menu_shift_shortcut_label = 2131623952;
            
            public const int abc_menu_space_shortcut_label = 2131623953;
            
            public const int abc_menu_sym_shortcut_label = 2131623954;
            
            public const int abc_prepend_shortcut_label = 2131623955;
            
            public const int abc_search_hint = 2131623956;
            
            public const int abc_searchview_description_clear = 2131623957;
            
            public const int abc_searchview_description_query = 2131623958;
            
            public const int abc_searchview_description_search = 2131623959;
            
            public const int abc_searchview_description_submit = 2131623960;
            
            public const int abc_searchview_description_voice = 2131623961;
            
            public const int abc_shareactionprovider_share_with = 2131623962;
            
            public const int abc_shareactionprovider_share_with_application = 2131623963;
            
            public const int abc_toolbar_collapse_description = 2131623964;
            
            public const int app_name = 2131623965;
            
            public const int appbar_scrolling_view_behavior = 2131623966;
            
            public const int ApplicationName = 2131623936;
            
            public const int bottom_sheet_behavior = 2131623967;
            
            public const int character_counter_content_description = 2131623968;
            
            public const int character_counter_overflowed_content_description = 2131623969;
            
            public const int character_counter_pattern = 2131623970;
            
            public const int chip_text = 2131623971;
            
            public const int clear_text_end_icon_content_description = 2131623972;
            
            public const int common_google_play_services_enable_button = 2131623973;
            
            public const int common_google_play_services_enable_text = 2131623974;
            
            public const int common_google_play_services_enable_title = 2131623975;
            
            public const int common_google_play_services_install_button = 2131623976;
            
            public const int common_google_play_services_install_text = 2131623977;
            
            public const int common_google_play_services_install_title = 2131623978;
            
            public const int common_google_play_services_notification_channel_name = 2131623979;
            
            public const int common_google_play_services_notification_ticker = 2131623980;
            
            public const int common_google_play_services_unknown_issue = 2131623981;
            
            public const int common_google_play_services_unsupported_text = 2131623982;
            
            public const int common_google_play_services_update_button = 2131623983;
            
            public const int common_google_play_services_update_text = 2131623984;
            
            public const int common_google_play_services_update_title = 2131623985;
            
            public const int common_google_play_services_updating_text = 2131623986;
            
            public const int common_google_play_services_wear_update_text = 2131623987;
            
            public const int common_open_on_phone = 2131623988;
            
            public const int common_signin_button_text = 2131623989;
            
            public const int common_signin_button_text_long = 2131623990;
            
            public const int error_icon_content_description = 2131623991;
            
            public const int exposed_dropdown_menu_content_description = 2131623992;
            
            public const int fab_transformation_scrim_behavior = 2131623993;
            
            public const int fab_transformation_sheet_behavior = 2131623994;
            
            public const int fcm_fallback_notification_channel_label = 2131623995;
            
            public const int firebase_database_url = 2131623996;
            
            public const int gcm_defaultSenderId = 2131623997;
            
            public const int google_storage_bucket = 2131623998;
            
            public const int Hello = 2131623937;
            
            public const int hello = 2131623999;
            
            public const int hide_bottom_view_on_scroll_behavior = 2131624000;
            
            public const int icon_content_description = 2131624001;
            
            public const int library_name = 2131624002;
            
            public const int list_view_default_empty_content = 2131624003;
            
            public const int mtrl_badge_numberless_content_description = 2131624004;
            
            public const int mtrl_chip_close_icon_content_description = 2131624005;
            
            public const int mtrl_exceed_max_badge_number_suffix = 2131624006;
            
            public const int mtrl_picker_a11y_next_month = 2131624007;
            
            public const int mtrl_picker_a11y_prev_month = 2131624008;
            
            public const int mtrl_picker_announce_current_selection = 2131624009;
            
            public const int mtrl_picker_cancel = 2131624010;
            
            public const int mtrl_picker_confirm = 2131624011;
            
            public const int mtrl_picker_date_header_selected = 2131624012;
            
            public const int mtrl_picker_date_header_title = 2131624013;
            
            public const int mtrl_picker_date_header_unselected = 2131624014;
            
            public const int mtrl_picker_day_of_week_column_header = 2131624015;
            
            public const int mtrl_picker_invalid_format = 2131624016;
            
            public const int mtrl_picker_invalid_format_example = 2131624017;
            
            public const int mtrl_picker_invalid_format_use = 2131624018;
            
            public const int mtrl_picker_invalid_range = 2131624019;
            
            public const int mtrl_picker_navigate_to_year_description = 2131624020;
            
            public const int mtrl_picker_out_of_range = 2131624021;
            
            public const int mtrl_picker_range_header_only_end_selected = 2131624022;
            
            public const int mtrl_picker_range_header_only_start_selected = 2131624023;
            
            public const int mtrl_picker_range_header_selected = 2131624024;
            
            public const int mtrl_picker_range_header_title = 2131624025;
            
            public const int mtrl_picker_range_header_unselected = 2131624026;
            
            public const int mtrl_picker_save = 2131624027;
            
            public const int mtrl_picker_text_input_date_hint = 2131624028;
            
            public const int mtrl_picker_text_input_date_range_end_hint = 2131624029;
            
            public const int mtrl_picker_text_input_date_range_start_hint = 2131624030;
            
            public const int mtrl_picker_text_input_day_abbr = 2131624031;
            
            public const int mtrl_picker_text_input_month_abbr = 2131624032;
            
            public const int mtrl_picker_text_input_year_abbr = 2131624033;
            
            public const int mtrl_picker_toggle_to_calendar_input_mode = 2131624034;
            
            public const int mtrl_picker_toggle_to_day_selection = 2131624035;
            
            public const int mtrl_picker_toggle_to_text_input_mode = 2131624036;
            
            public const int mtrl_picker_toggle_to_year_selection = 2131624037;
            
            public const int on_demand_manual_button_busy = 2131624038;
            
            public const int on_demand_manual_button_idle = 2131624039;
            
            public const int overflow_tab_title = 2131624040;
            
            public const int password_toggle_content_description = 2131624041;
            
            public const int path_password_eye = 2131624042;
            
            public const int path_password_eye_mask_strike_through = 2131624043;
            
            public const int path_password_eye_mask_visible = 2131624044;
            
            public const int path_password_strike_through = 2131624045;
            
            public const int project_id = 2131624046;
            
            public const int search_menu_title = 2131624047;
            
            public const int status_bar_notification_info_overflow = 2131624048;
            
            public const int trial_message = 2131624049;
            
            public const int trial_message_caption = 2131624050;
        }
    }
}
