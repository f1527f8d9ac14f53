/*
 * An empty class with no fields and only a parameterless constructor.
 */
namespace App.Dynamics {
public class DefaultHolder {
	public DefaultHolder() {
	}
}
}
