// Stand-in for the Xamarin.Essentials package: Contacts. The address book is empty until the device
// fills it with Contacts.SetDeviceContacts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ContactPhone
    {
        public ContactPhone(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; }

        public override string ToString() => PhoneNumber;
    }

    public class Contact
    {
        public Contact(string displayName, IEnumerable<ContactPhone> phones)
        {
            DisplayName = displayName;
            Phones = phones?.ToList() ?? new List<ContactPhone>();
        }

        public string DisplayName { get; }

        public List<ContactPhone> Phones { get; }

        public override string ToString() => DisplayName;
    }

    public static class Contacts
    {
        static volatile Contact[] book = Array.Empty<Contact>();

        public static Task<IEnumerable<Contact>> GetAllAsync() =>
            Task.FromResult<IEnumerable<Contact>>(book.Select(c => new Contact(c.DisplayName, c.Phones)).ToList());

        // Device hook: the phone's address book from now on.
        public static void SetDeviceContacts(IEnumerable<Contact> contacts) =>
            book = contacts?.ToArray() ?? Array.Empty<Contact>();
    }
}
