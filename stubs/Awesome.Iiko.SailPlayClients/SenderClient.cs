// In-memory replacement of the SailPlay loyalty service and its client library (the real ones can't be had here): called members only.
using System;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.ResponceContent;

namespace Awesome.Iiko.SailPlayClients
{
    public class SenderClient
    {
        private readonly Random _random = new Random();

        // "Delivers" the code by writing it to the console and the log.
        public Responce<SmsCodeData> SendSmsCode(string phone)
        {
            if (string.IsNullOrEmpty(phone)) return new Responce<SmsCodeData> { Data = new SmsCodeData { Status = ResponceStatus.Error } };
            string code;
            lock (_random) code = _random.Next(10000).ToString("D4");
            Console.WriteLine("SMS на номер {0}: код подтверждения {1}", phone, code);
            Serilog.Log.Information("SMS на номер {Phone}: код подтверждения {Code}", phone, code);
            return new Responce<SmsCodeData> { Data = new SmsCodeData { Status = ResponceStatus.Success, SmsCode = code } };
        }
    }
}
