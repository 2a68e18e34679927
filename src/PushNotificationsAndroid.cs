using UnityEngine;

/// <summary>
/// The place of push notifications in the plugin prefabs that PuzzleMain instantiates. It does
/// nothing: the project names no push-notification service to register with. Local notifications
/// are NotificationsManager's.
/// </summary>
public class PushNotificationsAndroid : MonoBehaviour
{
}
