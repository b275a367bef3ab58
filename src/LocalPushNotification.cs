/// <summary>
/// Local push notifications; GameManager only takes the instance at start.
/// </summary>
public class LocalPushNotification {

	#region SINGLETON PATTERN
	static LocalPushNotification instance = new LocalPushNotification();
	public static LocalPushNotification Instance() {
		return instance;
	}
	#endregion
}
