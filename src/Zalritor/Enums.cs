// Enums (states, modes, teams, sound and car types, axes, menu states).
namespace Zalritor {

    // int-backed: stored in and unboxed from the room property "curGameState".
    // Zero (0) is a room with no state yet (arena rooms are created with 0); Start is a race room's first state;
    // None is kept apart from 0 so the lobby's "false gamestate" check does not hide new arena rooms.
    public enum GameState : int {
        None = -1,
        Zero = 0,
        Start,
        Countdown,
        Battle,
        Racing,
        FlagCaptured,
        Results,
        FinishRace
    }

    public enum PlayMode {
        Normal,
        Arena,
        Defend,
        Race,
        AI
    }

    public enum ArenaMode {
        CaptureTheFlag,
        TeamDeathMatch
    }

    // ToString().ToLower() gives the names used for flags and room keys ("blue", "red").
    public enum TeamName {
        None,
        Blue,
        Red
    }

    public enum SoundType {
        HitBlast
    }

    public enum CarType {
        Car,
        Jet
    }

    public enum Axis {
        Forward,
        Right,
        Up
    }

    // Player.cFreezeMode is an int: 0 is None, anything above is frozen.
    public enum CFreezeMode {
        None = 0
    }

    public enum PauseMenuState {
        IDLE,
        GRAPHICS,
        REPORT,
        CONECTION
    }
}
