using Zenject;
using UnityEngine;

namespace Commands
{
    /// <summary>
    /// Help class for command creation. Please, do NOT use it, instead create instances via Zenject signal bindings and operators.
    /// Please, do NOT inherit from commands unless ABSOLUTELY necessary, as this pattern has lots of caveats in implementation.
    /// This pattern is needed to clear history or pass Zenject injections to commands.
    /// </summary>
    public class Zen
    {
        public static Zen instance { get; set; }

        private DiContainer _container;

        [Inject]
        public DiContainer Container
        {
            get => _container;
            set
            {
                // The first container injected becomes the shared instance; later injections only
                // set their own container.
                if (instance == null)
                    instance = this;

                _container = value;
            }
        }

        /// <summary>
        /// Clears the static before each play session, so a leftover instance from the last run is
        /// not reused.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void ResetInstance()
        {
            instance = null;
        }
    }
}
