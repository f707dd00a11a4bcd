// Stand-in for Firebase Crashlytics: reports go to the console.
using System;

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void SetUserId(string identifier)
        {
            Console.WriteLine("[Crashlytics] SetUserId " + identifier);
        }
    }
}
