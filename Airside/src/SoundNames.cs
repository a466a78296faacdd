/// <summary>
/// The MasterAudio sound groups and dialogue clips the code plays. Each member's name (through
/// ToString) is the name of its sound group or clip, so the names must match the audio set-up
/// exactly, spelling included.
/// </summary>
public enum SoundNames
{
    // User interface
    AA_UI_General_Selection,
    AA_Coin_Get_Mario_Style,

    // Character creation
    AA_AVATAR_GENDER_SELECT_FEMALE,
    AA_AVATAR_GENDER_SELECT_MALE,
    AA_AVATAR_HAIRSTYLE_SELECT,
    AA_AVATAR_SKIN_HAIR_Colour_Select,

    // Airfield and planes
    AA_Airfield_Jumbo_Idle_Stereo_Loop,
    AA_Airfield_Jumbo_Shutdown_Stereo,
    AA_Airfield_Jumbo_Startup_Taxi_Stereo_Start,
    AA_Airfield_Jumbo_Tyre_Screech_Touchdown,
    AA_Airfield_VehicleTimer_Timer_Click_LOOP,

    // Baggage minigame
    AA_BaggageGame_PointsScreen_STEREO,
    AA_BaggageGame_PoweDownLifty_STEREO,
    AA_BaggageGame_PoweUpAlert_MONO,
    AA_BaggageGame_PoweUpLifty_STEREO,
    AA_BaggageGame_PoweUpShifty_STEREO,
    BG_MediumBaggage,

    // Dialogue (the _AP variants are the lines that mention airport points)
    AA_DIAL_ANDY_Control_tower_Another_plane_is_Ready_for_Takeoff,
    AA_DIAL_ANDY_Control_tower_Another_plane_is_Ready_for_Takeoff_AP,
    AA_DIAL_ANDY_Tilly_please_report_to_the_Airfield,
    AA_DIAL_ANDY_Tilly_please_report_to_the_Airfield_AP,
    AA_DIAL_ROGER_I_think_I_can_see_something_broken_down_there,
    AA_DIAL_ROGER_Tilly_please_send_a_part_to_the_airfield,
    AA_DIAL_ROGER_Tilly_please_send_a_part_to_the_airfield_AP,
    AA_DIAL_TILLY_Andy_the_part_has_been_delivered,
    AA_DIAL_TILLY_Andy_the_part_has_been_delivered_AP,
    AA_DIAL_TILLY_Baggage_convayor_belt_is_ready,
    AA_DIAL_TILLY_We_need_help_in_the_warehouse_right_away_v2,
    AA_DIAL_TILLY_We_need_help_in_the_warehouse_right_away_v2_AP,
    AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield,
    AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield_AP,

    // World
    AA_Generic_Litter_Pickup_3,
    AA_Generic_VendingMachine_Sequence_V1,
    AA_Generic_VendingMachine_Sequence_V2,

    // Vehicles
    AA_Vehicles_Frank_CrateDoorClose_LiftLower,
    AA_Vehicles_Frank_Crate_LiftRaise,
    AA_Vehicles_Gallon_Horn_Long,
    AA_Vehicles_Gallon_Refuel_End,
    AA_Vehicles_Gallon_Refuel_Loop,
    AA_Vehicles_Lifty_Honk_4x_Toots,
    AA_Vehicles_Shifty_Horn_Longer_Toot,
    AA_Vehicles_Swifty_Horn_Toot,
    AA_Vehicles_Thought_Bubble
}
