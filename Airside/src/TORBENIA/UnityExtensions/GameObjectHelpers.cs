using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    /// <summary>
    /// Extension methods for the <see cref="UnityEngine.GameObject"/> class.
    /// </summary>
    public static class GameObjectHelpers
    {
        /// <summary>
        /// True when the object is the avatar this client controls: it carries the PlayerAPI and its
        /// PhotonView is ours. Remote players' avatars (proxies) and every other object give false.
        /// </summary>
        public static bool IsPlayerAvatar(this GameObject gameObject)
        {
            if (gameObject == null || gameObject.GetComponent<PlayerAPI>() == null)
            {
                return false;
            }

            PhotonView photonView = gameObject.GetComponent<PhotonView>();
            return photonView != null && photonView.isMine;
        }

        /// <summary>
        /// Puts the object and all its children, at any depth, on the named layer.
        /// </summary>
        public static void SetLayerHierarchically(this GameObject gameObject, string layerName)
        {
            int layer = LayerMask.NameToLayer(layerName);
            SetLayer(gameObject.transform, layer);
        }

        private static void SetLayer(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            for (int i = 0; i < transform.childCount; i++)
            {
                SetLayer(transform.GetChild(i), layer);
            }
        }
    }
}
