/*
 * Wraps a notification's text unchanged in a read-only property.
 */
namespace DradeZo
{
  public class BackendNotification
  {
	public string Content { get; }

	public BackendNotification(string notificationString)
	{
	  Content = notificationString;
	}
  }
}
