/*
 * Declares two groups of settings: printers and SignalR values, and mail, SQL and API values. It
 * also declares a worker whose DoWork task takes a cancellation token.
 */
namespace DORNEFEN.Interfaces
{
    public interface IRenmerexDPServiceSettings
    {
        public string PakbonPrinter { get; set; }
        public string FactuurPrinter { get; set; }
        public string SignarRUrl { get; set; }
        public string SignalRId { get; set; }
    }

    public interface IRenmerexServiceSettings
    {
        public string MailServer { get; set; }
        public int MailPort{ get; set; }
        public string SQLServer { get; set; }
        public string SQLDatabase { get; set; }
        public string ApiUrl { get; set; }

    }

    public interface IRenmerexWorker
    {
        Task DoWork(CancellationToken stoppingToken);

        /// <summary>
        /// Settings has only a setter, so this interface lets a worker receive its settings but not
        /// expose them.
        /// </summary>
        IRenmerexServiceSettings Settings { set; }
    }
}
