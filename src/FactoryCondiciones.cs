/*
 * Hands out a new CondicionesRecuperador, typed as ICondiciones, on each call.
 */
using PsigInterfaces;

namespace CondicionesLib
{
    public static class FactoryCondiciones
    {
        public static ICondiciones GetManejadorCondicion() 
        {
            return new CondicionesRecuperador();
        }
    }
}
