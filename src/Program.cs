namespace IVR
{
    using System;

    /// <summary>
    /// Starts the back end: the connection string is its one argument, each line of standard input a request, each line of standard output its reply
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            TransactionFunction transaction = new TransactionFunction();
            transaction.connection = args[0];
            string request;
            while ((request = Console.ReadLine()) != null) Console.WriteLine(transaction.GetRequest(request));
        }
    }
}
