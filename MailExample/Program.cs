/*
 * Example caller of ObleLor.Mail doing what a late-bound COM client does, with no COM: it creates
 * the class by its ProgId, sets each property given on the command line as Name=Value by name,
 * calls Send and prints ErrorDescription.
 */
using System;

namespace MailExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            var mail = (ObleLor._Mail)Activator.CreateInstance(Type.GetType("ObleLor.Mail, ObleLor", true));
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                var property = typeof(ObleLor._Mail).GetProperty(arg.Substring(0, equals));
                property.SetValue(mail, Convert.ChangeType(arg.Substring(equals + 1), property.PropertyType));
            }
            mail.Send();
            if (mail.ErrorDescription == "")
            {
                Console.WriteLine("The mail went out.");
                return 0;
            }
            Console.WriteLine(mail.ErrorDescription);
            return 1;
        }
    }
}
