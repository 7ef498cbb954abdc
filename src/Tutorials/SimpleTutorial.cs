/*
 * Declares no members of its own; all of its behaviour is inherited from AbstractTutorial.
 */
using UnityEngine;

namespace Tutorials
{
    public class SimpleTutorial : AbstractTutorial
    {
    }
}
