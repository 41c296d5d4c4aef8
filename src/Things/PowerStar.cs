/*
 * Declares an empty class with no members or behaviour.
 */
using FantasyLand.BoilerPlate;

namespace FantasyLand.Things
{
    class PowerStar
    {
    }
}
