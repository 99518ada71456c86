namespace IVR.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SqlServer;
    using Xunit;

    /// <summary>
    /// Each job of the back end, through TransactionFunction on the SQL Server stand-in with src/IVR.sql and Prescriptions.sql
    /// </summary>
    public class TransactionFunctionTests
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, and Start returns the one actually
        /// bound; the scripts run before listening begins, so the tables exist before any
        /// connection.
        /// </summary>
        static readonly int Port = Server.Start(0, Path.Combine(AppContext.BaseDirectory, "IVR.sql"), Path.Combine(AppContext.BaseDirectory, "Prescriptions.sql"));

        readonly TransactionFunction transaction = new TransactionFunction { connection = "Server=127.0.0.1," + Port + ";User Id=sa;Password=stand-in;Encrypt=false" };

        /// <summary>
        /// The rows that a query about the request returns
        /// </summary>
        static List<string[]> Rows(string sql, string request)
        {
            // This skips TDS and runs on the shared TSql, and [0] takes the first result set, so a
            // query that returns none throws here.
            return Server.Database.Run(sql, TSql.Variables(("@request", request)))[0].Rows;
        }

        /// <summary>
        /// The request's IVRIncomingMessage row: MessageType, RxNumber, and the OutgoingMessage stored against it
        /// </summary>
        static string[] Stored(string request)
        {
            // Single fails the test if the request was stored zero or several times, or if no
            // outgoing message is joined to its row.
            return Rows("select i.MessageType, i.RxNumber, o.OutgoingMessage from IVRIncomingMessage i join IVROutgoingMessage o on o.IncomingID = i.RecordID where i.IncomingMessage = @request", request).Single();
        }

        /// <summary>
        /// The Rx_RefillResponse rows of the request: the fill that each refers to
        /// </summary>
        static List<string[]> Refills(string request)
        {
            return Rows("select r.RefRxID from Rx_RefillResponse r join IVRIncomingMessage i on i.RecordID = r.REFID where i.IncomingMessage = @request", request);
        }

        [Fact]
        public void LookUpAnswersWithThePrescriptionsLatestFill()
        {
            string request = "R0400LT0000000001011000001   001010010112341";
            string reply = transaction.GetRequest(request);

            Assert.Equal(19 + 572, reply.Length);
            Assert.StartsWith("R0400LR000000000101A1000001             2 60   202710012026110130 30   ", reply);
            Assert.Equal("20261001", reply.Substring(84, 8));
            Assert.Equal("JANE DOE".PadRight(30), reply.Substring(186, 30));
            Assert.Equal("LISINOPRIL 10MG TAB".PadRight(30), reply.Substring(311, 30));
            Assert.Equal("0 ", reply.Substring(567, 2));
            // MessageType holds the two letters after R0400 in the request, and RxNumber holds the
            // 1000001 that the request carries.
            Assert.Equal(new[] { "LT", "1000001", reply }, Stored(request));

            // A prescription number missing from the data still gets a full-length reply, with R
            // where the found case has A.
            reply = transaction.GetRequest("R0400LT0000000002019999999   0010100101");
            Assert.Equal(19 + 572, reply.Length);
            Assert.StartsWith("R0400LR000000000201R9999999   ", reply);
        }

        [Fact]
        public void FillOrderIsQueuedForAKnownPrescriptionOnly()
        {
            string request = "R0400FT0000000003011000002   00101123460   202612151430PC5550300001" + "CALL WHEN READY".PadRight(40) + "Y00101";
            Assert.Equal("R0400FR0000000003011000002   101  A" + "Successfully".PadRight(20), transaction.GetRequest(request));
            Assert.Equal("FT", Stored(request)[0]);
            // Exactly one refill response row must exist for the request, and it must point at
            // fill record 2.
            Assert.Equal("2", Refills(request).Single()[0]);

            request = "R0400FT0000000004019999999   00101123460   202612151430PC5550300001" + "".PadRight(40) + "Y00101";
            Assert.Equal("R0400FR0000000004019999999   101  R" + "Not Found".PadRight(20), transaction.GetRequest(request));
            // An unknown prescription is answered with R and Not Found, and no refill row is
            // queued for it.
            Assert.Empty(Refills(request));
        }

        [Fact]
        public void UnknownTransactionTypeIsAnInvalidMessage()
        {
            string request = "R0400XX0000000005011000001";
            Assert.Equal("Invalid Message.", transaction.GetRequest(request));
            // Even an invalid message is stored, with the reply text as its outgoing message.
            Assert.Equal("Invalid Message.", Stored(request)[2]);
        }

        [Fact]
        public void RequestShorterThanItsHeaderIsStoredWithItsError()
        {
            string request = "R0400LT00";
            Assert.Equal("Error:Invalid Message", transaction.GetRequest(request));
            // Only the Error: prefix of the stored reply is checked, not its full text.
            Assert.StartsWith("Error:", Stored(request)[2]);
        }

        [Fact]
        public void ReplyWithNoClassIsLogged()
        {
            string log = Path.Combine(AppContext.BaseDirectory, "Errorlog.txt");
            // Deleting the log first makes the final Contains check see only lines written during
            // this test.
            File.Delete(log);
            // With FR's ClassName blanked, the test expects the error reply; the finally puts
            // FillReply back so later tests on the shared database still get fill replies.
            Server.Database.Run("update IVRTransactionClass set ClassName = @name where Code = 'FR'", TSql.Variables(("@name", "")));
            try
            {
                Assert.Equal("Error occured in Response", transaction.GetRequest("R0400FT0000000006019999999   00101"));
            }
            finally
            {
                Server.Database.Run("update IVRTransactionClass set ClassName = @name where Code = 'FR'", TSql.Variables(("@name", "FillReply")));
            }
            // Errorlog writes module then function separated by " | ", so this checks that the
            // failure was logged with module IVR.Transaction and function OutgoingMessage.
            Assert.Contains("IVR.Transaction | OutgoingMessage", File.ReadAllText(log));
        }
    }
}
