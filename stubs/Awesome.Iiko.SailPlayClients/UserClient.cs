// In-memory replacement of the SailPlay loyalty service and its client library (the real ones can't be had here): called members only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Newtonsoft.Json;

namespace Awesome.Iiko.SailPlayClients
{
    /// <summary>
    /// Keeps guests, marketing actions and privileges in memory, read once from a JSON file (by
    /// default sailplay-data.json beside the assembly), and answers the calls made on them. A guest
    /// is found by phone when the key is phone and by OriginUserId for any other key; an unknown
    /// guest gives a UserData with Error status, or null data for privileges and recommendations,
    /// and CreateUser gives Error when the phone or card is taken. Answers are JSON-serialized
    /// copies, while create, update and merge change the stored guests in place. Every public call
    /// holds one lock.
    /// </summary>
    public class UserClient
    {
        private class Seed
        {
            public List<UserData> Guests { get; set; } = new List<UserData>();
            public List<MarketingActionInfo> Actions { get; set; } = new List<MarketingActionInfo>();
            public List<Privilege> Privileges { get; set; } = new List<Privilege>();
        }

        private readonly Seed _data;
        private readonly object _lock = new object();

        public UserClient() : this(Path.Combine(Path.GetDirectoryName(typeof(UserClient).Assembly.Location), "sailplay-data.json")) { }

        public UserClient(string dataPath)
        {
            _data = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(dataPath));
            foreach (var g in _data.Guests)
            {
                g.Status = ResponceStatus.Success;
                g.Points ??= new UserPoints();
                g.Tags ??= new List<string>();
                g.Purchases ??= new List<Purchase>();
                g.PointsEvents ??= new List<PointsEvent>();
            }
        }

        private static T Copy<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        private static Responce<T> Answer<T>(T data) => new Responce<T> { Data = data };
        private static Responce<UserData> Error() => Answer(new UserData { Status = ResponceStatus.Error });

        private UserData Find(UserIdParam key, object value)
        {
            var s = Convert.ToString(value);
            return _data.Guests.FirstOrDefault(g => (key == UserIdParam.phone ? g.Phone : g.OriginUserId) == s);
        }

        private static Responce<UserData> Answer(UserData guest, bool history = true)
        {
            var copy = Copy(guest);
            if (!history) { copy.Purchases = null; copy.PointsEvents = null; }
            return Answer(copy);
        }

        public Responce<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user, int history)
        {
            lock (_lock)
            {
                var g = Find(user.Key, user.Value);
                return g == null ? Error() : Answer(g, history == 1);
            }
        }

        public Responce<UserData> CreateUser(Dictionary<UserIdParam, object> ids)
        {
            lock (_lock)
            {
                ids.TryGetValue(UserIdParam.phone, out var p);
                ids.TryGetValue(UserIdParam.card, out var c);
                var phone = string.IsNullOrEmpty(Convert.ToString(p)) ? null : Convert.ToString(p);
                var card = string.IsNullOrEmpty(Convert.ToString(c)) ? null : Convert.ToString(c);
                if ((phone != null && Find(UserIdParam.phone, phone) != null) || (card != null && Find(UserIdParam.card, card) != null))
                    return Error();
                var g = new UserData
                {
                    Status = ResponceStatus.Success, Phone = phone, OriginUserId = card, Sex = Gender.None, Points = new UserPoints(),
                    Tags = new List<string>(), Purchases = new List<Purchase>(), PointsEvents = new List<PointsEvent>()
                };
                _data.Guests.Add(g);
                return Answer(g);
            }
        }

        public Responce<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> values)
        {
            lock (_lock)
            {
                var g = Find(user.Key, user.Value);
                if (g == null) return Error();
                foreach (var v in values)
                    switch (v.Key)
                    {
                        case UpdateUserParam.firstName: g.FirstName = (string)v.Value; break;
                        case UpdateUserParam.lastName: g.LastName = (string)v.Value; break;
                        case UpdateUserParam.middleName: g.MiddleName = (string)v.Value; break;
                        case UpdateUserParam.birthDate:
                            g.BirthDate = v.Value == null ? (DateTime?)null : DateTime.ParseExact((string)v.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            break;
                        case UpdateUserParam.sex: g.Sex = (Gender)v.Value; break;
                    }
                return Answer(g);
            }
        }

        // Moves a card (and its points and history) from a card-only guest to the guest with the phone.
        public Responce<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to)
        {
            lock (_lock)
            {
                var src = Find(UserIdParam.card, from.Value);
                var dst = Find(UserIdParam.phone, to.Value);
                if (src == null || dst == null || src == dst) return Error();
                dst.OriginUserId = src.OriginUserId;
                dst.Points.Confirmed += src.Points.Confirmed;
                dst.PointsEvents.AddRange(src.PointsEvents);
                dst.Purchases.AddRange(src.Purchases);
                _data.Guests.Remove(src);
                return Answer(dst);
            }
        }

        public Responce<List<Privilege>> GetPrivileges(KeyValuePair<UserIdParam, object> user)
        {
            lock (_lock)
            {
                var g = Find(user.Key, user.Value);
                return Answer(g == null ? null : Copy(_data.Privileges.Where(p => g.Tags.Contains(p.Tag)).ToList()));
            }
        }

        // Codes bought by other guests and never by this one, most bought first.
        public Responce<List<string>> GetRecommendedProducts(KeyValuePair<UserIdParam, object> user)
        {
            lock (_lock)
            {
                var g = Find(user.Key, user.Value);
                if (g == null) return Answer<List<string>>(null);
                var own = new HashSet<string>(g.Purchases.SelectMany(p => p.Products).Select(p => p.Code));
                return Answer(_data.Guests.Where(o => o != g).SelectMany(o => o.Purchases).SelectMany(p => p.Products)
                    .Where(p => !own.Contains(p.Code)).GroupBy(p => p.Code)
                    .OrderByDescending(x => x.Sum(p => p.Quantity)).Select(x => x.Key).ToList());
            }
        }

        public Responce<List<MarketingActionInfo>> GetMarketingActions()
        {
            lock (_lock) return Answer(Copy(_data.Actions));
        }
    }
}
