// Stand-ins for the small asset-store and platform plugins the project imported: MeleeWeaponTrail
// (the weapon swoosh trail; here it keeps whether it emits), iOS_IAP (the iOS purchase component,
// unused on this Android build), and the namespaces the game imports but uses nothing from
// (DG.Tweening, Spine.Unity, Mogo.Util, ZMTool, _ISys.XMLTable, _ISys.GameSystem).
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
    public bool Emit { get; set; }
}

public class iOS_IAP : MonoBehaviour { }

namespace DG.Tweening { internal static class Placeholder { } }
namespace Spine.Unity { internal static class Placeholder { } }
namespace Mogo.Util { internal static class Placeholder { } }
namespace ZMTool { internal static class Placeholder { } }
namespace _ISys.XMLTable { internal static class Placeholder { } }
namespace _ISys.GameSystem { internal static class Placeholder { } }
