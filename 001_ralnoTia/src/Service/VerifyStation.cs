/*
 * Provides a static Verify method whose body is empty.
 */
using ralnoTia.Service;

namespace ralnoTia.Service
{
    public static class VerifyStation
    {  
        public static void Verify()
        {
        }
    }
}
