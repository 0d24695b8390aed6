using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// A transport of fluid from a source (<see cref="ITransportSource"/>) to a target
    /// (<see cref="ITransportTarget"/>). The volume is the volume moved into each target content.
    /// Transports are registered with the project.
    /// </summary>
    [Serializable]
    public class FluidTransport : ModelBase
    {
        private ITransportSource _source;
        private ITransportTarget _target;
        private int _volume;
        private int _countMixingAtAspiration;
        private int _countMixingAtDispension;
        private int _sortPosition;
        private bool _isConfirmed;

        public FluidTransport()
        {
            ObjectId = Guid.NewGuid();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the source of the transport.
        /// </summary>
        public virtual ITransportSource Source
        {
            get { return _source; }
            set { _source = value; }
        }

        /// <summary>
        /// Gets or sets the target of the transport.
        /// </summary>
        public virtual ITransportTarget Target
        {
            get { return _target; }
            set { _target = value; }
        }

        /// <summary>
        /// Gets or sets the volume transported into each target content.
        /// </summary>
        public virtual int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        /// <summary>
        /// Gets or sets how often the source is mixed before aspirating.
        /// </summary>
        public int CountMixingAtAspiration
        {
            get { return _countMixingAtAspiration; }
            set { _countMixingAtAspiration = value; }
        }

        /// <summary>
        /// Gets or sets how often the target is mixed after dispensing.
        /// </summary>
        public int CountMixingAtDispension
        {
            get { return _countMixingAtDispension; }
            set { _countMixingAtDispension = value; }
        }

        /// <summary>
        /// Gets or sets the position of the transport in a sorted transport list.
        /// </summary>
        public int SortPosition
        {
            get { return _sortPosition; }
            set { _sortPosition = value; }
        }

        /// <summary>
        /// Gets or sets whether the user confirmed the transport in the manually sorted list.
        /// </summary>
        public bool IsConfirmed
        {
            get { return _isConfirmed; }
            set { _isConfirmed = value; }
        }

        /// <summary>
        /// Gets how many single transports of the current volume are done per source content. A
        /// content transported into a reaction of ten wells gives 10; a sample group transported
        /// into a reaction with a repeat count of 3 gives 3.
        /// </summary>
        public int CountSingleTransportsForCurrentVolume
        {
            get
            {
                ReadOnlyCollection<FluidTransportElement> elements = GetTransportElements();
                int sourceCount = elements.Select(element => element.SourceContent).Distinct().Count();
                if (sourceCount == 0)
                {
                    return 0;
                }
                return elements.Count / sourceCount;
            }
        }

        #endregion

        #region Transport Elements

        /// <summary>
        /// Splits the transport into single transfers from a source content into a target content.
        /// Each target content gets the transport's volume from the source content linked to it:
        /// the only source content, the sample assigned to the target content, or the source
        /// content at the same index.
        /// </summary>
        public virtual ReadOnlyCollection<FluidTransportElement> GetTransportElements()
        {
            var elements = new List<FluidTransportElement>();
            if (Source == null || Target == null)
            {
                return elements.AsReadOnly();
            }

            ReadOnlyCollection<Content> sourceContents = Source.ContentList;
            ReadOnlyCollection<Content> targetContents = Target.ContentList;
            if (sourceContents.Count < 1)
            {
                return elements.AsReadOnly();
            }

            for (int index = 0; index < targetContents.Count; index++)
            {
                Content targetContent = targetContents[index];
                Content sourceContent = FindSourceContentForTarget(sourceContents, targetContent, index);
                if (sourceContent != null)
                {
                    elements.Add(new FluidTransportElement(sourceContent, targetContent, Volume));
                }
            }

            return elements.AsReadOnly();
        }

        private static Content FindSourceContentForTarget(ReadOnlyCollection<Content> sourceContents, Content targetContent, int index)
        {
            if (sourceContents.Count == 1)
            {
                return sourceContents[0];
            }

            Content linkedContent = null;
            if (targetContent is FunctionalAreas.StorageContent)
            {
                linkedContent = ((FunctionalAreas.StorageContent)targetContent).SampleContent;
            }
            else if (targetContent is DilutionContent)
            {
                linkedContent = ((DilutionContent)targetContent).Sample;
            }

            if (linkedContent != null)
            {
                return sourceContents.Contains(linkedContent) ? linkedContent : null;
            }

            if (index < sourceContents.Count)
            {
                return sourceContents[index];
            }
            return null;
        }

        #endregion

        #region Cyclic Transports

        /// <summary>
        /// Determines whether a transport from the source to the target would close a cycle, i.e.
        /// whether the target already feeds the source, directly or through other transports.
        /// </summary>
        public static bool CreatesCyclicTransport(ITransportSource source, ITransportTarget target)
        {
            if (source == null || target == null)
            {
                return false;
            }

            if (ReferenceEquals(source, target))
            {
                return true;
            }

            return IsTargetInPredecessors(source, target, new HashSet<ITransportSource>());
        }

        private static bool IsTargetInPredecessors(ITransportSource source, ITransportTarget target, HashSet<ITransportSource> visitedSources)
        {
            if (!visitedSources.Add(source))
            {
                return false;
            }

            foreach (FluidTransport incomingTransport in source.FindFluidTransports(FluidTransportDirection.Incoming))
            {
                ITransportSource predecessor = incomingTransport.Source;
                if (predecessor == null)
                {
                    continue;
                }

                if (ReferenceEquals(predecessor, target))
                {
                    return true;
                }

                if (IsTargetInPredecessors(predecessor, target, visitedSources))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Copy

        /// <summary>
        /// Copies the transport's values to the target transport.
        /// </summary>
        public virtual void CopyTo(FluidTransport target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            target.DisplayName = DisplayName;
            target.Source = Source;
            target.Target = Target;
            target.Volume = Volume;
            target.CountMixingAtAspiration = CountMixingAtAspiration;
            target.CountMixingAtDispension = CountMixingAtDispension;
            target.SortPosition = SortPosition;
            target.IsConfirmed = IsConfirmed;
        }

        public override object Clone()
        {
            var clone = new FluidTransport();
            clone.IsClone = true;
            CopyTo(clone);
            return clone;
        }

        #endregion

        public override string ToString()
        {
            string sourceName = Source != null ? Source.SourceName : string.Empty;
            string targetName = Target != null ? Target.TargetName : string.Empty;
            return sourceName + " -> " + targetName;
        }
    }
}
