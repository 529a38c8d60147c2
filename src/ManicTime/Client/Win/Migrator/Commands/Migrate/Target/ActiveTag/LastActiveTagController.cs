namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    /// <summary>
    /// The name of the controller that last set the active tag.
    /// </summary>
    public class LastActiveTagController
    {
        public string ControllerName { get; set; }

        public LastActiveTagController(string controllerName)
        {
            ControllerName = controllerName;
        }
    }
}
