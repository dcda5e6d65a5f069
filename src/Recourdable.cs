    /// <summary>
    /// Abstract base for recorded series; subclasses raise maxTime to the largest time recorded.
    /// </summary>
    public abstract class Recourdable
    {
        public float maxTime;
		protected Recourdable()
		{

		}
    }
