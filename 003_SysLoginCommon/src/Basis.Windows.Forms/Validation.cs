namespace Basis.Windows.Forms
{
    /// <summary>
    /// Gewichtung eines Validierungsfehlers.
    /// </summary>
    public enum ErrorWeightTypes
    {
        Weight4
    }

    /// <summary>
    /// Beschriftung, die das Steuerelement kennt, das sie beschriftet.
    /// </summary>
    public class Label : System.Windows.Forms.Label
    {
        public System.Windows.Forms.Control Extendee { get; set; }
    }
}

namespace Basis.Windows.Forms.Validation
{
    /// <summary>
    /// Steuerelement, dessen Wert geprüft werden kann.
    /// </summary>
    public interface ISupportsValidation
    {
        object GetValue();
    }

    /// <summary>
    /// Basis aller Validierungsregeln.
    /// </summary>
    public abstract class ValidationRuleBase
    {
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract ErrorWeightTypes Weight { get; set; }
        public abstract bool Validate(object value);
    }
}
