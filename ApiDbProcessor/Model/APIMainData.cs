namespace ApiDbProcessor.Model
{
    /// <summary>
    /// The envelope of every AppServerCall answer: the result code, a message for the app,
    /// the data of the action and the session token.
    /// </summary>
    public class APIMainData
    {
        public string Message { get; set; }
        public int ShResult { get; set; }
        public object Data { get; set; }
        public string Token { get; set; }
    }
}
