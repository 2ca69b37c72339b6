namespace MiviFen.Models.Entities
{
    /// <summary>
    /// The envelope of every API answer: callers branch on isSuccess and show Message on failure.
    /// </summary>
    public class ResponseObj<T>
    {
        public bool isSuccess { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
