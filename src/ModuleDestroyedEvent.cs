/*
 * Carries the destroyed module to the EventManager handlers for this type.
 */
using ShipBuilding.Modules;

public class ModuleDestroyedEvent : EventManager.IEvent
{
	public Module module;
}
