namespace SoldeVex.SolreraES.Core.Application.Message
{
    /// <summary>
    /// The answer that a service call hands back: whether it worked, and what it gives.
    /// </summary>
    public class SolreraResult
    {
        public bool success { get; set; }
        public object data { get; set; }
    }
}
