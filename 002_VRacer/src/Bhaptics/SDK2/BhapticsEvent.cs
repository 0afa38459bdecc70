/*
 * Gathers the string keys for haptic events: race moments such as the countdown, crashes, weapons
 * and pickups, plus handlebar, button and menu contact. Each value is the lower-case,
 * underscore-separated form of its constant's name, so code that compares or passes these keys
 * must use exactly that text. Being const, the values are compiled into every caller that uses
 * them.
 */
namespace Bhaptics.SDK2
{
    /// <summary>
    /// Holds only constants, grouped loosely by situation, with no behaviour or state of its own.
    /// </summary>
    public class BhapticsEvent
    {
        //In-game
        public const string GAME_START = "game_start";
        public const string LANDING_FROM_AIR = "landing_from_air";

        /// <summary>
        /// Left and right variants come in pairs, so code choosing a side must pick the matching
        /// key.
        /// </summary>
        public const string LEANING_TOWARDS_RIGHT = "leaning_towards_right";
        public const string LEANING_TOWARDS_LEFT = "leaning_towards_left";

        /// <summary>
        /// The countdown keys run 3, 2, 1 and then go, one key per step.
        /// </summary>
        public const string COUNTDOWN_3 = "countdown_3";
        public const string COUNTDOWN_2 = "countdown_2";
        public const string COUNTDOWN_1 = "countdown_1";
        public const string COUNTDOWN_GO = "countdown_go";

        public const string BIKE_SPEED_ZERO_RUMBLE = "bike_speed_zero_rumble";
        public const string CHANGING_HELMET = "changing_helmet";
        public const string CHANGING_CLOTHES = "changing_clothes";

        public const string FINISH_RACING_RANK1 = "finish_racing_rank1";
        public const string FINISH_RACE = "finish_race";

        /// <summary>
        /// Crash feedback is split into a base key and a direction key.
        /// </summary>
        public const string BIKE_CRASH_LIGHT_BASE = "bike_crash_light_base";
        public const string BIKE_CRASH_LIGHT_DIRECTION = "bike_crash_light_direction";
        public const string HIT_BY_MINE = "hit_by_mine";

        public const string DEPLOY_MINE = "deploy_mine";

        public const string PUTTING_ON_SHIELD = "putting_on_shield";
        public const string BLOCKING_BACK_MISSILE_WHILE_ON_SHIELD = "blocking_back_missile_while_on_shield";
        public const string BLOCKING_MINE_WHILE_ON_SHIELD = "blocking_mine_while_on_shield";
        public const string ABSORBING_WEAPONS_AS_ENERGY = "absorbing_weapons_as_energy";

        public const string SHOOTING_MISSLE = "shooting_missle";
        public const string GACHA_WIN = "gacha_win";

        public const string GOING_OVER_BOOST_TILE = "going_over_boost_tile";

        public const string GET_HIT_BY_PROJECTILE = "get_hit_by_projectile";

        public const string GOING_OVER_ITEM_TILE = "going_over_item_tile";
        public const string BIKE_GETS_BLOWN_UP_AND_GET_RESET = "bike_gets_blown_up_and_get_reset";

        public const string HITTING_HARD_WALL = "hitting_hard_wall";

        public const string BRAKE = "brake";
        public const string ACCELERATE = "accelerate";

        /// <summary>
        /// Grab keys mark taking hold of a handle, while the rumble keys below name the effect
        /// during holding.
        /// </summary>
        public const string GRAB_BIKE_HANDLE_LEFT = "grab_bike_handle_left";
        public const string GRAB_BIKE_HANDLE_RIGHT = "grab_bike_handle_right";

        public const string WHEN_HOLDING_HANDLE_RUMBLE_LEFT = "when_holding_handle_rumble_left";
        public const string WHEN_HOLDING_HANDLE_RUMBLE_RIGHT = "when_holding_handle_rumble_right";

        public const string BUTTON_TOUCH_RIGHT = "button_touch_right";
        public const string BUTTON_TOUCH_LEFT = "button_touch_left";

        public const string GRAB_FIGURES_ON_MENU_LEFT = "grab_figures_on_menu_left";
        public const string GRAB_FIGURES_ON_MENU_RIGHT = "grab_figures_on_menu_right";

        public const string UPWARD_SLOPE = "upward_slope";
        public const string GET_HIT_BY_MISSILE = "get_hit_by_missile";
        public const string BIKE_FLAME = "bike_flame";
        public const string FALLING = "falling";

        /// <summary>
        /// Rumble keys for forward movement and rough ground.
        /// </summary>
        public const string BIKE_MOVE_FORWARD_RUMBLE = "bike_move_forward_rumble";
        public const string RUMBLE_ON_STONE_AND_GRASS_AREA = "rumble_on_stone_and_grass_area";
    }
}
