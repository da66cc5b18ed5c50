using System;

using MidaVex.GdtAnalysis;
using MidaVex.Geometry;

namespace MidaVex.GdtAnalysisSupport
{
public partial class GdtSinglePartToleranceVerification
{
#region Private members
//	*** FEATURE CONSTRAINTS
	private void CompoundSubFeatAnnos(GdtVerifiedFeature vfeat, GdtObjectCollection annos)
	{
		// Iterate through each size constraint
		for(int i = 0; i < vfeat.SizeControls.Count; i++)
			if(!annos.Contains(vfeat.SizeControls[i]))
				annos.Add(vfeat.SizeControls[i]);
		// Iterate through each x constraint
		for(int i = 0; i < vfeat.XControls.Count; i++)
			if(!annos.Contains(vfeat.XControls[i]))
				annos.Add(vfeat.XControls[i]);
		// Iterate through each y constraint
		for(int i = 0; i < vfeat.YControls.Count; i++)
			if(!annos.Contains(vfeat.YControls[i]))
				annos.Add(vfeat.YControls[i]);
		// Iterate through each z constraint
		for(int i = 0; i < vfeat.ZControls.Count; i++)
			if(!annos.Contains(vfeat.ZControls[i]))
				annos.Add(vfeat.ZControls[i]);
		// Iterate through each rx constraint
		for(int i = 0; i < vfeat.RxControls.Count; i++)
			if(!annos.Contains(vfeat.RxControls[i]))
				annos.Add(vfeat.RxControls[i]);
		// Iterate through each ry constraint
		for(int i = 0; i < vfeat.RyControls.Count; i++)
			if(!annos.Contains(vfeat.RyControls[i]))
				annos.Add(vfeat.RyControls[i]);
		// Iterate through each rz constraint
		for(int i = 0; i < vfeat.RzControls.Count; i++)
			if(!annos.Contains(vfeat.RzControls[i]))
				annos.Add(vfeat.RzControls[i]);
	}
#endregion
#region Public domain members
//	*** FEATURE CONSTRAINTS
		public void FeatureConstraints(int ii, GeoTransform drf)
		{
			// First, get constrained dimensions from evaluated applied annotations
			FeatureConstraints(_sortedFeatures[ii], true, drf);
			// Check for pattern and compound features to see if they inherit
			// dimensional control from the features they are made up of
			if(_sortedFeatures[ii].Feature is GdtPattern)
				PatternConstraints(_sortedFeatures[ii]);
			else if(_sortedFeatures[ii].Feature is GdtCompoundHole)
			{
				// The applied sub-features are reduced to bare features here, so they can be
				// compared with _sortedFeatures entries through Equals.
				GdtCompoundHole    compFeat = _sortedFeatures[ii].Feature as GdtCompoundHole;
				GdtFeatureCollection    subFeats = new GdtFeatureCollection();
				GdtAppliedFeatureCollection    appFeats = compFeat.GetSubFeatures();
				for(int i = 0; i < appFeats.Count; i++)
					subFeats.Add(appFeats[i].Feature);

				// The start value is larger than any real radius, so the first cylinder always
				// replaces it. When two radii are equal, the strict < keeps the earlier one.
				double		minR = 1e+100;					// find smallest cylinder
				GdtFeature	minCyl = null;
				
				for (int i = 0; i < subFeats.Count; i++)
				{
					if (subFeats[i] is GdtCylinder)
					{
						GdtCylinder	cyl = subFeats[i] as GdtCylinder;
						GeoCylinder	geoc = cyl.GetNomCylinder();
						if (geoc.R < minR)
						{
							minCyl = cyl;
							minR = geoc.R;
						}
					}
					// Iterate through each composing sub-feature
					bool bFound = false;
					// Only features before ii in the sorted list are searched, so a sub-feature
					// has to sort ahead of its compound hole to pass anything on. A sub-feature
					// that is not found adds nothing.
					for(int k = 0; !bFound && k < ii; k++)
						if(_sortedFeatures[k].Feature.Equals(subFeats[i]))
						{	// Sub-feature has been previously evaluated
							// OverConstrained is only ever ORed, so once it is set on the hole it
							// stays set.
							bFound = true;
							_sortedFeatures[ii].OverConstrained =
							  _sortedFeatures[ii].OverConstrained ||
							  _sortedFeatures[k].OverConstrained;
						}
				}
				// Position and orientation come only from the smallest-radius cylinder, and they
				// are ORed in, so they can add control but never take it away. For example, with
				// sub-cylinders of radius 5 and 3, the radius 3 one is used. If there is no
				// cylinder sub-feature, nothing is inherited here.
				if (minCyl != null)
					for (int k = 0; k < ii; k++)					// find its vfeat
						if (_sortedFeatures[k].Feature.Equals(minCyl))
						{
							_sortedFeatures[ii].XControlled = _sortedFeatures[ii].XControlled || _sortedFeatures[k].XControlled;
							_sortedFeatures[ii].YControlled = _sortedFeatures[ii].YControlled || _sortedFeatures[k].YControlled;
							_sortedFeatures[ii].ZControlled = _sortedFeatures[ii].ZControlled || _sortedFeatures[k].ZControlled;
							_sortedFeatures[ii].RxControlled = _sortedFeatures[ii].RxControlled || _sortedFeatures[k].RxControlled;
							_sortedFeatures[ii].RyControlled = _sortedFeatures[ii].RyControlled || _sortedFeatures[k].RyControlled;
							_sortedFeatures[ii].RzControlled = _sortedFeatures[ii].RzControlled || _sortedFeatures[k].RzControlled;
							_sortedFeatures[ii].OverConstrained = _sortedFeatures[ii].OverConstrained || _sortedFeatures[k].OverConstrained;
							// Size is inherited only for a BiFeature compound made of exactly one
							// sub-feature. In every other case the size control comes from the
							// hole's own annotations alone.
							if (compFeat.CompoundType() == GdtCompoundHole.GdtCompoundHoleType.BiFeature && subFeats.Count == 1)
								_sortedFeatures[ii].SizeControlled = _sortedFeatures[ii].SizeControlled || _sortedFeatures[k].SizeControlled;
							break;
						}
			}
			else if (_sortedFeatures[ii].Feature is GdtExtrude)
			{
				ExtrudeConstraints(_sortedFeatures[ii]);
			}
		}
	
	/// <summary>
	/// An extrusion starts out fully controlled and not over-constrained. Each earlier-sorted
	/// sub-feature then ANDs in its control and ORs in its over-constraint. So one uncontrolled
	/// sub-feature clears that degree of freedom, and if no sub-feature is found the extrusion
	/// stays fully controlled.
	/// </summary>
	private void ExtrudeConstraints(GdtVerifiedFeature vfeat)
	{
		if (vfeat.Feature is GdtExtrude)
		{
			GdtExtrude		gextr = vfeat.Feature as GdtExtrude;
			//	Set initial constraints for extrusion
			vfeat.FormControlled = true;
			vfeat.RxControlled = true;
			vfeat.RyControlled = true;
			vfeat.RzControlled = true;
			vfeat.SizeControlled = true;
			SizeConstraintStatus(vfeat);
			vfeat.XControlled = true;
			vfeat.YControlled = true;
			vfeat.ZControlled = true;
			vfeat.OverConstrained = false;
			GdtFeatureCollection		subFeatures = new GdtFeatureCollection();
			GdtAppliedFeatureCollection	appFeats = gextr.GetSubFeatures();
			for(int i = 0; i < appFeats.Count; i++)
				subFeatures.Add(appFeats[i].Feature);
			// If vfeat is not in the list, IndexOf returns -1 and the search below runs zero
			// times, so every flag stays true.
			int		ii = _sortedFeatures.IndexOf(vfeat);
			// Determine if anything is constrained from sub-features
			for(int i = 0; i < subFeatures.Count; i++)
			{
				bool		bFound = false;
				for(int k = 0; !bFound && k < ii; k++)
					if(_sortedFeatures[k].Feature.Equals(subFeatures[i]))
					{
						bFound = true;
						vfeat.FormControlled = vfeat.FormControlled && _sortedFeatures[k].FormControlled;
						vfeat.RxControlled = vfeat.RxControlled && _sortedFeatures[k].RxControlled;
						vfeat.RyControlled = vfeat.RyControlled && _sortedFeatures[k].RyControlled;
						vfeat.RzControlled = vfeat.RzControlled && _sortedFeatures[k].RzControlled;
						vfeat.SizeControlled = vfeat.SizeControlled && _sortedFeatures[k].SizeControlled;
						vfeat.XControlled = vfeat.XControlled && _sortedFeatures[k].XControlled;
						vfeat.YControlled = vfeat.YControlled && _sortedFeatures[k].YControlled;
						vfeat.ZControlled = vfeat.ZControlled && _sortedFeatures[k].ZControlled;
						vfeat.OverConstrained = vfeat.OverConstrained || _sortedFeatures[k].OverConstrained;
					}
			}
		}
	}
	
	/// <summary>
	/// A pattern starts out fully controlled and is then narrowed by ANDing across its member
	/// features. Over-constraint is ORed in from the members instead.
	/// </summary>
	private void PatternConstraints(GdtVerifiedFeature vfeat)
	{
		// Make sure feature is a pattern
		if(vfeat.Feature is GdtPattern)
		{
			vfeat.FormControlled = true;   // Ignore form control as it is set
			vfeat.RxControlled = true;
			vfeat.RyControlled = true;
			vfeat.RzControlled = true;
			vfeat.SizeControlled = true;
			vfeat.XControlled = true;
			vfeat.YControlled = true;
			vfeat.ZControlled = true;
			GdtFeatureCollection members = new GdtFeatureCollection();
            ExpandPattern(vfeat.Feature as GdtPattern, members);
			bool orientX = false;
			bool orientY = false;
			bool orientZ = false;
			bool orientRx = false;
			bool orientRy = false;
			bool orientRz = false;
			// positionOrProfile is set only when X, Y or Z is controlled by a position, composite position
			// or profile, or when the form is controlled by a profile. Each loop stops at the
			// first match.
			bool positionOrProfile = false;
			// Determine if pattern is position or profile
			for(int i = 0; !positionOrProfile && i < vfeat.XControls.Count; i++)
			{
				if((vfeat.XControls[i] is GdtPosition) || 
					(vfeat.XControls[i] is GdtCompositePosition) ||
					(vfeat.XControls[i] is GdtProfile))
				{
					positionOrProfile = true;
				}
			}
			for(int j = 0; !positionOrProfile && j < vfeat.YControls.Count; j++)
			{
				if((vfeat.YControls[j] is GdtPosition) || 
					(vfeat.YControls[j] is GdtCompositePosition) ||
					(vfeat.YControls[j] is GdtProfile))
				{
					positionOrProfile = true;
				}
			}
			for(int k = 0; !positionOrProfile && k < vfeat.ZControls.Count; k++)
			{
				if((vfeat.ZControls[k] is GdtPosition) || 
					(vfeat.ZControls[k] is GdtCompositePosition) ||
					(vfeat.ZControls[k] is GdtProfile))
				{
					positionOrProfile = true;
				}
			}
			if(!positionOrProfile)
			{
				for(int m = 0; !positionOrProfile && m < vfeat.FormControls.Count; m++)
					if(vfeat.FormControls[m] is GdtProfile)
						positionOrProfile = true;
			}
			// When positionOrProfile is set, an origin constraint on any member counts for the whole
			// pattern. When it is not set, all the orient flags stay false and the members are
			// left unchanged.
			for(int i = 0; positionOrProfile && i < members.Count; i++)
			{
				//	Determine orientation of patterns
				GdtVerifiedFeature member = _sortedFeatures[members[i]];
				// Lookups that return null are skipped, so they neither narrow the pattern nor
				// take on origin control.
				if(member != null)
				{
					orientX =  orientX || member.XOriginConstraint;
					orientY =  orientY || member.YOriginConstraint;
					orientZ =  orientZ || member.ZOriginConstraint;
					orientRx =  orientRx || member.RxOriginConstraint;
					orientRy =  orientRy || member.RyOriginConstraint;
					orientRz =  orientRz || member.RzOriginConstraint;
				}
			}
			// Members take on the pattern-wide origin control first, and only then are they ANDed
			// into the pattern. This order lets shared origin control count toward the pattern's
			// own X, Y, Z and rotation flags.
			for(int i = 0; i < members.Count; i++)
			{
				GdtVerifiedFeature member = _sortedFeatures[members[i]];
				if(member != null)
				{
					member.XControlled = orientX || member.XControlled;
					member.YControlled = orientY || member.YControlled;
					member.ZControlled = orientZ || member.ZControlled;
					member.RxControlled = orientRx || member.RxControlled;
					member.RyControlled = orientRy || member.RyControlled;
					member.RzControlled = orientRz || member.RzControlled;
					vfeat.FormControlled = (vfeat.FormControlled && member.FormControlled);  // Inherit form control from sub-features
					vfeat.RxControlled = (vfeat.RxControlled && member.RxControlled);  // Inherit orientation control from sub-features
					vfeat.RyControlled = (vfeat.RyControlled && member.RyControlled);  // Inherit orientation control from sub-features
					vfeat.RzControlled = (vfeat.RzControlled && member.RzControlled);  // Inherit orientation control from sub-features
					vfeat.SizeControlled = (vfeat.SizeControlled && member.SizeControlled);  // Inherit sizing control from sub-features
					vfeat.XControlled = (vfeat.XControlled && member.XControlled);  // Inherit location control from sub-features
					vfeat.YControlled = (vfeat.YControlled && member.YControlled);  // Inherit location control from sub-features
					vfeat.ZControlled = (vfeat.ZControlled && member.ZControlled);  // Inherit location control from sub-features
					vfeat.OverConstrained = (vfeat.OverConstrained || member.OverConstrained);  // Inherit over-constraint from sub-features
				}
			}
		}
	}
	
	/// <summary>
	/// At the first level, an IMeasurePoints feature gets its tangency checked and then each of its
	/// applied features is evaluated with firstlevel false. That stops the recursion after one
	/// level. Applied features that are not in _sortedFeatures give an IndexOf of -1 and are
	/// skipped.
	/// </summary>
	private void FeatureConstraints(GdtVerifiedFeature vfeat, bool firstlevel, GeoTransform drf)
	{
		// Tangency is run before the recursion below, so the applied features are evaluated after
		// it.
		if(firstlevel && vfeat.Feature is IMeasurePoints)
			TangencyConstraints(vfeat);
		if(firstlevel && vfeat.Feature is IMeasurePoints)
		{
			GdtObjectCollection		appFeats = vfeat.Feature.GetAppliedFeatures();
			for(int i = 0; i < appFeats.Count; i++)
			{
				int	i1 = _sortedFeatures.IndexOf(appFeats[i] as GdtFeature);
				if(i1 >= 0)
				{
					FeatureConstraints(_sortedFeatures[i1], false, drf);
				}
			}
		}
		else if(vfeat.Feature is GdtConeCircle)
		{
			GdtConeCircle	gcirc = vfeat.Feature as GdtConeCircle;
			GdtObjectCollection	coll = gcirc.GetAppliedAnnotations();
			if(gcirc.Type == GdtConeCircle.GdtConeCircleType.DiaCircle)
			{
				// A DiaCircle's Z counts as controlled once a diameter or radius annotation is
				// applied to it. The loop stops at the first match and never clears a Z that was
				// already true.
				for(int i = 0; !vfeat.ZControlled && i < coll.Count; i++)
				{
					if((coll[i] is GdtDiameter) || (coll[i] is GdtRadius))
						vfeat.ZControlled = true;
				}
			}
			else if(gcirc.Type == GdtConeCircle.GdtConeCircleType.HeldCircle)
			{
				// A HeldCircle's Z needs a distance-between annotation, either plain or composite,
				// instead.
				for(int i = 0; !vfeat.ZControlled && i < coll.Count; i++)
				{
					if((coll[i] is GdtDistanceBetween) || (coll[i] is GdtCompositeDistanceBetween))
						vfeat.ZControlled = true;
				}	
			}
		}
		else if(vfeat.Feature is GdtIntersectLine)	// IntersectLine lines are always center lines
			IntersectLine(vfeat);
		else if(vfeat.Feature is GdtIntersectCircle)	// IntersectCircle circles are always center lines
			IntersectCircle(vfeat);
		else if(vfeat.Feature is GdtIntersectPlane)	// IntersectPlane planes are always center planes
			IntersectPlane(vfeat);
		else if(vfeat.Feature is GdtIntersectPoint)
			IntersectPoint(vfeat);
		else if(vfeat.Feature is GdtBestfitPlane)
		{
				BestfitPlane(vfeat);
		}
	}
#endregion
}
}
