// Stand-in for the connector's message library (ConnectorLib.JSON): the effect requests that the client app sends,
// and the answers and game states that the plug-in sends back, each made into JSON with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ConnectorLib.JSON
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EffectStatus { Success, Failure, Unavailable, Retry, Finished }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GameState { Good, Error, NoConnection, NoPlayer, Paused, LevelLoading, NoGameFocus }

    public class EffectRequest
    {
        public uint id;
        public string code;
    }

    public class EffectResponse
    {
        public uint id;
        public EffectStatus status;
        public string message;

        public EffectResponse(uint id, EffectStatus status, string message = null)
        {
            this.id = id;
            this.status = status;
            this.message = message;
        }

        public static EffectResponse Retry(uint id, string message) => new(id, EffectStatus.Retry, message);
        public static EffectResponse Failure(uint id, string message) => new(id, EffectStatus.Failure, message);
        public static EffectResponse Unavailable(uint id, string message) => new(id, EffectStatus.Unavailable, message);
        public static EffectResponse Finished(uint id, string message = null) => new(id, EffectStatus.Finished, message);
    }

    public class GameUpdate
    {
        public GameState state;
        public string message;

        public GameUpdate(GameState state, string message = null)
        {
            this.state = state;
            this.message = message;
        }
    }
}
