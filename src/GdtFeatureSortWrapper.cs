/*
 * Wraps one GdtFeature and caches, on first request, the collections that sorting code asks for:
 * applied tolerances, referenced features, applied annotations and features, part position,
 * controlling features, and the origin chain. Each getter fills its field once and returns the
 * same object on every later call, so changes to the feature made after that are not seen.
 * GetControllingFeatures builds on AppliedAnnotations and GetAppliedFeatures.
 * GetOriginChainFeatures walks annotation origins recursively, starting from
 * GetAppliedAnnotations.
 */
using MidaVex.GdtAnalysis;
using System.Runtime.InteropServices;
using System;

namespace MidaVex.GdtAnalysisSupport
{
	[GuidAttribute("7CBCDD80-98F9-4921-8014-02AA44F8AB6C")]
	internal class GdtFeatureSortWrapper
	{
		internal GdtFeature Feature;
		GdtObjectCollection appliedTolerances;
		GdtPersistancePairCollection referencedFeatures;
		GdtObjectCollection notRequiredReferenceFeatures;
		GdtObjectCollection appliedAnnotations;
		GdtObjectCollection appliedFeatures;
		GdtObjectCollection controllingFeatures;
		GdtFeatureCollection originChainFeatures;
		/// <summary>
		/// -1 means "not yet found"; a lookup that also returns -1 leaves it unset, so the search
		/// repeats on the next call.
		/// </summary>
		int partIndex = -1;

		internal GdtFeatureSortWrapper(GdtFeature feat)
		{
			this.Feature = feat;
		}
		/// <summary>
		/// Despite its name, it fills the appliedTolerances cache through
		/// GdtSinglePartToleranceVerification, a different source from GetAppliedAnnotations, which
		/// asks the feature itself.
		/// </summary>
		internal GdtObjectCollection AppliedAnnotations()
		{
			if (appliedTolerances == null)
			{
				appliedTolerances = new GdtObjectCollection();
				GdtSinglePartToleranceVerification.AppliedTolerances(this.Feature, appliedTolerances);
			}
			return appliedTolerances;
		}

		internal GdtPersistancePairCollection ReferencedFeatures()
		{
			if (referencedFeatures == null)
			{
				referencedFeatures = new GdtPersistancePairCollection();
				// The cache keeps whatever ReferencedFeatures returns, not necessarily the
				// collection created on the line above.
				referencedFeatures = this.Feature.ReferencedFeatures(referencedFeatures);
			}
			return referencedFeatures;
		}
		internal GdtObjectCollection GetNotRequiredReferenceFeatures()
		{
			if (notRequiredReferenceFeatures == null)
			{
				notRequiredReferenceFeatures = this.Feature.GetNotRequiredReferenceFeatures();
			}
			return notRequiredReferenceFeatures;
		}

		internal GdtObjectCollection GetAppliedAnnotations()
		{
			if (appliedAnnotations == null)
			{
				appliedAnnotations = this.Feature.GetAppliedAnnotations();
			}
			return appliedAnnotations;
		}

		internal GdtObjectCollection GetAppliedFeatures()
		{
			if (appliedFeatures == null)
			{
				appliedFeatures = this.Feature.GetAppliedFeatures();
			}
			return appliedFeatures;
		}
		internal int GetPartIndex(GdtPart part)
		{
			if (partIndex < 0)
			{
				// Once a non-negative index is cached, later calls return it whatever part is
				// passed.
				partIndex = part.Features.IndexOf(Feature);
			}
			return partIndex;
		}

		/// <summary>
		/// Builds a de-duplicated list in order of first appearance from: controlling features of
		/// this feature's tolerance annotations; those of annotations on applied best-fit planes;
		/// those of annotations on features an applied extrude references; and, for a compound
		/// notch, its open-side feature plus its annotations' and its best-fit planes' controlling
		/// features. Each step checks Contains, which scans the list, before adding.
		/// </summary>
		internal GdtObjectCollection GetControllingFeatures()
		{
			if (controllingFeatures == null)
			{
				controllingFeatures = new GdtObjectCollection();

				GdtObjectCollection annos = AppliedAnnotations();

				for (int i = 0; i < annos.Count; i++)
				{
					GdtAnnotation anno = annos[i] as GdtAnnotation;
					if (anno != null)
					{
						GdtObjectCollection subList = anno.GetControllingFeatures();
						for (int j = 0; j < subList.Count; j++)
						{
							if (controllingFeatures.Contains(subList[j]) == false)
							{
								controllingFeatures.Add(subList[j]);
							}
						}
					}
				}

				// Only GdtBestfitPlane, GdtExtrude and GdtCompoundNotch entries contribute; any
				// other applied feature is ignored.
				GdtObjectCollection feats = GetAppliedFeatures();
				for (int i = 0; i < feats.Count; i++)
				{
					if (feats[i] is GdtBestfitPlane)
					{
						GdtBestfitPlane bfPlane = feats[i] as GdtBestfitPlane;
						GdtObjectCollection bfAnnos = bfPlane.GetAppliedAnnotations();
						for (int j = 0; j < bfAnnos.Count; j++)
						{
							GdtAnnotation anno = bfAnnos[j] as GdtAnnotation;
							if (anno != null)
							{
								GdtObjectCollection subList = anno.GetControllingFeatures();
								for (int k = 0; k < subList.Count; k++)
								{
									if (controllingFeatures.Contains(subList[k]) == false)
									{
										controllingFeatures.Add(subList[k]);
									}
								}
							}
						}
					}
					else if (feats[i] is GdtExtrude)
					{
						GdtExtrude extFeat = feats[i] as GdtExtrude;
						GdtPersistancePairCollection refFeats = new GdtPersistancePairCollection();
						extFeat.ReferencedFeatures(refFeats);
						for (int j = 0; j < refFeats.Count; j++)
						{
							// A reference that is not a GdtFeature gives null here and is
							// skipped.
							GdtFeature refFeat = refFeats[j].NamedObject as GdtFeature;
							if (refFeat == null)
							{
								continue;
							}
							GdtObjectCollection extAnnos = refFeat.GetAppliedAnnotations();
							for (int k = 0; k < extAnnos.Count; k++)
							{
								GdtAnnotation extAnno = extAnnos[k] as GdtAnnotation;
								if (extAnno != null)
								{
									GdtObjectCollection subList = extAnno.GetControllingFeatures();
									for (int l = 0; l < subList.Count; l++)
									{
										if (controllingFeatures.Contains(subList[l]) == false)
										{
											controllingFeatures.Add(subList[l]);
										}
									}
								}
							}
						}
					}
					else if (feats[i] is GdtCompoundNotch)
					{
						GdtCompoundNotch compoundNotch = feats[i] as GdtCompoundNotch;
						GdtFeature openSideFeat = compoundNotch.GetOpenSideReferenceFeature();
						GdtObjectCollection compoundAnnos = compoundNotch.GetAppliedAnnotations();
						bool hasDimAnno = false;
						for (int j = 0; j < compoundAnnos.Count; ++j)
						{
							if (compoundAnnos[j] is GdtLength)
							{
								hasDimAnno = true;
								break;
							}
						}

						// The open side is followed only when the notch carries a GdtLength
						// annotation. For example, a notch with just a non-length annotation adds
						// nothing from its open side.
						if ((openSideFeat != null) && (hasDimAnno == true))
						{
							if (controllingFeatures.Contains(openSideFeat) == false)
							{
								controllingFeatures.Add(openSideFeat);
							}

							GdtObjectCollection openSideAnnos = openSideFeat.GetAppliedAnnotations();
							for (int j = 0; j < openSideAnnos.Count; j++)
							{
								GdtAnnotation anno = openSideAnnos[j] as GdtAnnotation;
								if (anno != null)
								{
									GdtObjectCollection subList = anno.GetControllingFeatures();
									for (int k = 0; k < subList.Count; k++)
									{
										if (controllingFeatures.Contains(subList[k]) == false)
										{
											controllingFeatures.Add(subList[k]);
										}
									}
								}
							}

							GdtObjectCollection openSideFeats = openSideFeat.GetAppliedFeatures();
							for (int j = 0; j < openSideFeats.Count; j++)
							{
								if (openSideFeats[j] is GdtBestfitPlane)
								{
									GdtBestfitPlane bfPlane = openSideFeats[j] as GdtBestfitPlane;
									GdtObjectCollection bfAnnos = bfPlane.GetAppliedAnnotations();
									for (int k = 0; k < bfAnnos.Count; k++)
									{
										GdtAnnotation anno = bfAnnos[k] as GdtAnnotation;
										if (anno != null)
										{
											GdtObjectCollection subList = anno.GetControllingFeatures();
											for (int l = 0; l < subList.Count; l++)
											{
												if (controllingFeatures.Contains(subList[l]) == false)
												{
													controllingFeatures.Add(subList[l]);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return controllingFeatures;
		}

		/// <summary>
		/// Starts from the feature's own applied annotations, not the tolerance list used by
		/// GetControllingFeatures. For example, if this feature has a distance annotation whose
		/// origin is B, and B has an angle annotation whose origin is C, the result is [B, C].
		/// </summary>
		internal GdtFeatureCollection GetOriginChainFeatures()
		{
			if (originChainFeatures == null)
			{
				originChainFeatures = new GdtFeatureCollection();
				GdtAnnotationCollection checkedAnnos = new GdtAnnotationCollection();
				OriginChain(checkedAnnos, GetAppliedAnnotations(), originChainFeatures);
			}
			return originChainFeatures;
		}

		/// <summary>
		/// A depth-first walk that shares checkedAnnos and features across all recursive calls. An
		/// annotation already in checkedAnnos is skipped, and a feature already in features is
		/// neither added nor expanded again. That stops cycles, such as two features whose
		/// annotations point at each other, from recursing forever.
		/// </summary>
		private void OriginChain(GdtAnnotationCollection checkedAnnos, GdtObjectCollection annos, GdtFeatureCollection features)
		{
			for (int i = 0; i < annos.Count; ++i)
			{
				GdtAnnotation anno = annos[i] as GdtAnnotation;
				if (checkedAnnos.Contains(anno) == false)
				{
					checkedAnnos.Add(anno);

					GdtFeature originFeat = null;
					// Only these five annotation types carry an origin; any other annotation is
					// marked checked but adds nothing.
					if (anno is GdtDistanceBetween)
					{
						GdtDistanceBetween distAnno = anno as GdtDistanceBetween;
						originFeat = distAnno.OriginFeature;
					}
					else if (anno is GdtCompositeDistanceBetween)
					{
						GdtCompositeDistanceBetween distAnno = anno as GdtCompositeDistanceBetween;
						originFeat = distAnno.OriginFeature;
					}
					else if (anno is GdtAngleBetween)
					{
						GdtAngleBetween angleAnno = anno as GdtAngleBetween;
						originFeat = angleAnno.OriginFeature;
					}
					else if (anno is GdtTangency)
					{
						GdtTangency annotation = anno as GdtTangency;
						originFeat = annotation.OriginFeature;
					}
					else if (anno is GdtThickness)
					{
						GdtThickness annotation = anno as GdtThickness;
						originFeat = annotation.OriginFeature;
					}


					// The origin is added before its own annotations are walked, so it appears in
					// the result ahead of the features reached through it.
					if ((originFeat != null) && (features.Contains(originFeat) == false))
					{
						features.Add(originFeat);

						GdtObjectCollection featAnnos = originFeat.GetAppliedAnnotations();
						OriginChain(checkedAnnos, featAnnos, features);

						// For an intersect line, both defining planes are followed: their
						// annotations are walked, and any intersect lines applied to those planes
						// are added and expanded too. The planes themselves are not added here.
						if (originFeat is GdtIntersectLine)
						{
							GdtIntersectLine isect = originFeat as GdtIntersectLine;
							GdtAppliedFeature appFeat1 = isect.GetPlaneFeature1();
							if ((appFeat1 != null) && (appFeat1.Feature != null))
							{
								featAnnos = appFeat1.Feature.GetAppliedAnnotations();
								OriginChain(checkedAnnos, featAnnos, features);

								//need to check this applied features planes
								GdtObjectCollection featCol = appFeat1.Feature.GetAppliedFeatures();
								foreach (GdtFeature feature in featCol)
								{
									if ((feature is GdtIntersectLine) && (features.Contains(feature) == false))
									{
										features.Add(feature);

										featAnnos = feature.GetAppliedAnnotations();
										OriginChain(checkedAnnos, featAnnos, features);
									}
								}
							}
							GdtAppliedFeature appFeat2 = isect.GetPlaneFeature2();
							if ((appFeat2 != null) && (appFeat2.Feature != null))
							{
								featAnnos = appFeat2.Feature.GetAppliedAnnotations();
								OriginChain(checkedAnnos, featAnnos, features);

								//need to check this applied features planes
								GdtObjectCollection featCol = appFeat2.Feature.GetAppliedFeatures();
								foreach (GdtFeature feature in featCol)
								{
									if ((feature is GdtIntersectLine) && (features.Contains(feature) == false))
									{
										features.Add(feature);

										featAnnos = feature.GetAppliedAnnotations();
										OriginChain(checkedAnnos,featAnnos, features);
									}
								}
							}
						}


						// Best-fit planes are added once each, like every other feature in the
						// chain, even when two origins reach the same plane.
						GdtObjectCollection appFeats = originFeat.GetAppliedFeatures();
						foreach (GdtFeature feature in appFeats)
						{
							if ((feature is GdtBestfitPlane) && (features.Contains(feature) == false))
							{
								features.Add(feature);
								featAnnos = feature.GetAppliedAnnotations();
								OriginChain(checkedAnnos, featAnnos, features);
							}
						}
					}

				}
			}
		}

	}
}
