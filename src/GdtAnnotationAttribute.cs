using System;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
    /// <summary>
    /// Provides additional attribute information about DifferenceEntity when annotation is invalid
    /// Available Only on Invalid Segments
    /// </summary>
    [Guid("397558D6-99F1-48E3-A0F3-6285947AF3B3")]
    public class GdtAnnotationAttribute 
    {
        /// <summary>
        /// Defaults to the enum's zero value when the parameterless constructor is used, so an
        /// attribute built that way has no explicitly chosen difference type.
        /// </summary>
        GdtAnnotationAttributes _differenceType;
        /// <summary>
        /// Never set by either constructor; it stays false unless assembly-internal code assigns
        /// IsAngle afterwards.
        /// </summary>
        bool _isAngle;
        /// <summary>
        /// Starts as an empty string rather than null, but the three-argument constructor can still
        /// overwrite it with null.
        /// </summary>
        private string _annotation1Value = "";
        private string _annotation2Value = "";

        public GdtAnnotationAttribute ()
        {

        }

        /// <summary>
        /// Stores both annotation texts exactly as given, without copying, trimming or null checks,
        /// and leaves IsAngle false.
        /// </summary>
        public GdtAnnotationAttribute(GdtAnnotationAttributes difftype, string anno1Value, string anno2Value)
        {
            _differenceType = difftype;
            _annotation1Value = anno1Value;
            _annotation2Value = anno2Value;
        }
        /// <summary>
        /// Attribute Type
        /// </summary>
        public GdtAnnotationAttributes DifferenceType { 
            get
            {
                return _differenceType;
            }
            // Internal setters make the object read-only to callers outside this assembly.
            internal set
            {
                _differenceType = value;
            }
        }
        /// <summary>
        /// Available Only on Invalid Segments
        /// </summary>
        public string Annotation1Value {
            get
            {
                return _annotation1Value;
            }
            internal set
            {
                _annotation1Value = value;
            }
        }
        /// <summary>
        /// Available Only on Invalid Segments
        /// </summary>
        public string Annotation2Value
        {
            get
            {
                return _annotation2Value;
            }
            internal set
            {
                _annotation2Value = value;
            }
        }
        /// <summary>
        /// Is a Angular Dimension
        /// </summary>
        public bool IsAngle
        {
            get
            {
                return _isAngle;
            }
            internal set
            {
                _isAngle = value;
            }
        }
    }
}
