/*
 * Compares two datum targets attribute by attribute and records each mismatch as an annotation
 * attribute in a list that callers read through Differences after calling Compare. The comparer
 * keeps the last compared pair in Target1 and Target2 and reuses one list across calls, so callers
 * needing earlier results must copy them before the next Compare. Area size is checked only when
 * both area types match.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    [Guid("DA4C2C25-78C7-4372-A0D6-FB278E708B13")]
    public class GdtDatumTargetComparer
    {
        GdtDatumTarget _target1;
        GdtDatumTarget _target2;
        /// <summary>
        /// Differences returns this same instance and Compare clears it, so a reference a caller
        /// holds changes on the next comparison.
        /// </summary>
        GdtAnnotationAttributesCollection _diffs = new GdtAnnotationAttributesCollection();

        public GdtDatumTargetComparer()
        {
        }

        public GdtAnnotationAttributesCollection Differences
        {
            get
            {
                return this._diffs;
            }
        }

        public GdtDatumTarget Target1
        {
            get
            {
                return _target1;
            }
            // The setters are private, so the targets are only assigned by Compare.
            private set
            {
                _target1 = value;
            }
        }

        public GdtDatumTarget Target2
        {
            get
            {
                return _target2;
            }
            private set
            {
                _target2 = value;
            }
        }

        /// <summary>
        /// Records each differing attribute in Differences and returns true only when none is held.
        /// The list is cleared first, so it holds the differences of this call only. A null
        /// argument throws on the first property read.
        /// </summary>
        public bool Compare(GdtDatumTarget first, GdtDatumTarget second)
        {
            Target1 = first;
            Target2 = second;
            _diffs.Clear();
            bool result;

            result = true;


            // comparisons...

            if (first.TargetIdentifier != second.TargetIdentifier)
            {
                // Only the identifier entry carries both values; every other entry passes empty
                // strings, so it names the differing attribute but not the values.
                _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetIdentifier, first.TargetIdentifier, second.TargetIdentifier));
            }

            if (first.AreaType != second.AreaType)
            {
                // When area types differ, sizes are skipped, so one area entry at most is added:
                // circular against square gives only DatumTargetAreaStyle.
                _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetAreaStyle, "",""));
            }
            else
            {
                if (first.AreaType == GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeCircular)
                {
                    if (first.CircularAreaDiameter != second.CircularAreaDiameter)
                    {
                        _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetAreaSize,"",""));
                    }
                }
                else
                {
                    if (first.AreaType == GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeRectangular)
                    {
                        // A rectangle differs if either length or width differs; both differing
                        // still adds just one DatumTargetAreaSize entry.
                        if (first.RectangularAreaLength != second.RectangularAreaLength ||
                            first.RectangularAreaWidth != second.RectangularAreaWidth)
                        {
                            _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetAreaSize,"",""));
                        }
                    }
                    else
                    {
                        // Any other area type adds no size entry, whatever its sizes hold.
                        if (first.AreaType == GdtDatumTarget.GdtDatumTargetAreaType.gdtDatumTargetAreaTypeSquare)
                        {
                            if (first.SquareAreaLength != second.SquareAreaLength)
                            {
                                _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetAreaSize,"",""));
                            }
                        }

                    }
                }
            }

            // Movability is checked apart from the area, so one call adds up to three entries.
            if (first.IsMovable != second.IsMovable)
            {
                _diffs.Add(new GdtAnnotationAttribute(GdtAnnotationAttributes.DatumTargetMovableStyle, "", ""));
            }


            // anything in the differences at this point
            // means the targets do not match

            if (_diffs.Count > 0)
            {
                result = false;
            }

            return result;
        }
    }
}
