/*
 * Holds a public static flag and a private list of names; Add, Print and Collect have empty
 * bodies, so calling them changes nothing.
 */
using System.Collections.Generic;

namespace BelveTor.Common
{
    public static class DisposedObjectsTest
    {
        public static bool Allowed = false;

        private static List<string> _DestructorCalls = new List<string>();

        public static void Add(string name)
        {
        }

        public static void Print()
        {
        }

        public static void Collect()
        {
        }
    }
}
