// In-memory replacement of the SailPlay loyalty service and its client library (the real ones can't be had here): called members only.
namespace Awesome.Iiko.SailPlayClients.Enums
{
    public enum ResponceStatus { Success, Error }
    public enum Gender { None, male, female }
}

// Several caller names for one key: aliases share one value.
namespace Awesome.Iiko.SailPlayClients.Params
{
    public enum UserIdParam { phone, Phone = phone, card, CardNumber = card, UserGuid = card }
    public enum FromUserParam { card, UserGuid = card }
    public enum ToUserParam { phone, Phone = phone }
    public enum UpdateUserParam { firstName, lastName, middleName, birthDate, sex }
}
