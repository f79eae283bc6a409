using System;

namespace TELTALIA
{
    /// <summary>
    /// Gives code that the container does not create (views) the app's container.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        public IServiceProvider Container { get; set; }
    }
}
