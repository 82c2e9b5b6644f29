/*
 * Pairs a game enum value with a display name and turns that value into a telemetry interface
 * object; ToString returns the name, so an instance shows as that text wherever it is rendered as
 * a string.
 */
namespace MelveRio
{
    public class AvailableGame
    {
        /// <summary>
        /// Diagnostics is pinned to -1 and ProjectCARS to 0, so the remaining members count up from
        /// 1 in declared order; reordering or inserting members changes their numeric values.
        /// </summary>
        public enum Games
        {
            Diagnostics = -1,
            ProjectCARS = 0,
            RaceRoomExperience,
            AssettoCorsa,
            F12016,
            RFactor2,
            ProjectCARS2,
            IRacing,
            AutoMobilista,
            F12017,
            AssettoCorsaCompetizione,
            F1201X,
            AutoMobilista2
        };

        public string Name;
        public Games GameType;

        public AvailableGame(Games game, string displayName)
        {
            Name = displayName;
            GameType = game;
        }

        public override string ToString()
        {
            return Name;
        }

        public Interfaces.ITransmitterDll GetInterface()
        {
            // Game types with no case here, such as F12016, RFactor2 or F12017, fall to default
            // and give null, so callers must check the result before using it.
            switch (GameType)
            {
                case Games.Diagnostics:
                    return new Interfaces.Diagnostics();

                case Games.ProjectCARS:
                    return new Interfaces.ProjectCARS();

                case Games.RaceRoomExperience:
                    return new Interfaces.RaceRoomExperience();

                case Games.AssettoCorsa:
                    return new Interfaces.AssettoCorsa();

                case Games.AssettoCorsaCompetizione:
                    return new Interfaces.AssettoCorsaCompetizione();

                case Games.ProjectCARS2:
                    return new Interfaces.ProjectCARS2();

                case Games.AutoMobilista2:
                    return new Interfaces.AutoMobilista2();
                case Games.IRacing:
                    return new Interfaces.IRacing();

                default:
                    return null;


            }
        }
    }
}
