/*
 * SerialCoordinator holds an ordered list of controllers: CreateController builds one and appends
 * it, InsertController places an existing one at an index, RemoveController asserts presence
 * before removing, and GetControllers returns a copy for safe iteration.
 */
using System.Collections.Generic;

namespace CalveVan
{
	public class SerialCoordinator {

		public SerialController CreateController(SerialControllerConfiguration configuration) {
		

			SerialController newController = new SerialController(configuration);
			_controllers.Add(newController);

			Utils.Log("Creating Controller with name " + configuration.Name, newController, LogLevel.Info);

			return newController;
		}

        public void InsertController(int index, SerialController controller) {
			Utils.Log("Inserting Controller with name " + controller.Name, controller, LogLevel.Info);
			// Throws ArgumentOutOfRangeException when index is outside 0 to Count; duplicates are
			// not checked.
			_controllers.Insert(index, controller);
		}

		public void RemoveController(SerialController controller) {
			Utils.AssertThat(_controllers.Contains(controller), "Cannot remove non-present controller");
			Utils.Log("Removing Controller: " + controller.Name, controller, LogLevel.Info);
			_controllers.Remove(controller);
		}

		public List<SerialController> GetControllers() {
			List<SerialController> toReturn = new List<SerialController>();
			toReturn.AddRange(_controllers);
			return toReturn;
		}


		private readonly List<SerialController> _controllers = new List<SerialController>();
	}
}
