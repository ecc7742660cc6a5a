// Stand-in for the COM licence object srvBRRechte.BRLizenzClass (interface _BRLizenzClass, coclass BRLizenzClassClass).
// A licence stand-in holds no licence: it always refuses, i.e. it has no customer number.
namespace srvBRRechte
{
    public interface _BRLizenzClass
    {
        string psKundennummer { get; }
    }

    public class BRLizenzClassClass : _BRLizenzClass
    {
        /// <summary>
        /// Kundennummer der Lizenz; ohne Lizenz leer.
        /// </summary>
        public string psKundennummer
        {
            get { return string.Empty; }
        }
    }
}
