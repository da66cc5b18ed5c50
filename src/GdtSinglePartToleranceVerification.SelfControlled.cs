/*
 * Reports whether a datum-bearing tolerance annotation lists its own feature among the features
 * that control it.
 */
using System;
using System.Collections.Concurrent;


using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    public partial class GdtSinglePartToleranceVerification
    {
        private bool SelfControlled(GdtAnnotation tol)
        {
            // Annotations without datums return false without querying controlling features.
            bool result = tol is GdtWithDatums;
            if (result)
            {
                GdtObjectCollection controllingFeatures = tol.GetControllingFeatures();
                // Only a match in the loop sets true again, so an empty collection yields false.
                result = false;
                foreach (GdtObject controlling in controllingFeatures)
                {
                    if (controlling.Equals(tol.Feature))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
