// Core.Utils.Debug is the target of an alias (DgRewardInfoPanel.cs: using Debug = Core.Utils.Debug;)
// that the file does not use. It is a namespace, not a class, so that the many files that import
// both UnityEngine and Core.Utils keep one Debug (UnityEngine.Debug).
namespace Core.Utils.Debug
{
}
