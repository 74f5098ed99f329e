/*
 * Holds the shared BaseController but defines no request methods of its own.
 */
namespace DranoDor.IoT.API.Controller
{
	public class UserController
	{
		private BaseController _baseController;

		public UserController(BaseController baseController)
		{
			_baseController = baseController;
		}
	}
}
