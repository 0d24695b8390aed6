/*
 * Reagent content that can act as a transport source. It exposes itself as a one-item content
 * list, and it derives its source name, function name and start coordinate from its display name,
 * functional area and well. Clone and CopyTo carry the id and the return-remaining flag on top of
 * the base content fields.
 */
using System;
using System.Collections.Generic;

namespace Draviza.Piro.Domain
{
	using System.Collections.ObjectModel;
	using Validation;

	[Serializable]
	public class Reagent : Content, ITransportSource
	{
		private string _id;
		private bool _isReturnRemainingQuantity = true;		
	
		public Reagent()
		{
			ObjectId = Guid.NewGuid();
			IsReturnRemainingQuantityEnabled = true;
		}

		public override object Clone()
		{
			Reagent reagentCopy = new Reagent();
			reagentCopy.IsClone = true;
			this.CopyTo(reagentCopy);

			return reagentCopy;
		}

		public override void CopyTo(Content target)
		{
			base.CopyTo(target);

			(target as Reagent).Id = Id;
			(target as Reagent).IsReturnRemainingQuantityEnabled = IsReturnRemainingQuantityEnabled;
		}

		public string Id
		{
			get 
			{ 
				return _id; 
			}
			set 
			{ 
				// Stored in the form returned by Validator.RemoveSpecialCharactersFromString, so
				// reading Id back may not give exactly what was set.
				value = Validator.RemoveSpecialCharactersFromString(value);
				_id = value;
			}
		}

		public override bool IsReturnRemainingQuantityEnabled
		{
			get 
			{ 
				return _isReturnRemainingQuantity; 
			}
			set 
			{ 
				_isReturnRemainingQuantity = value;
			}
		}

		public ReadOnlyCollection<Content> ContentList
		{
			get 
			{
				return new List<Content>() { this }.AsReadOnly();
			}
		}


		public string SourceName { get  { return DisplayName;  } }
		public string FunctionName { get { return this.FunctionalArea.DisplayName; } }
		
		public int DefaultVolume { get { return 0; } }
		/// <summary>
		/// Joins the plate's and the position's display coordinates with a dot, so "3" and "H12"
		/// give "3.H12", the format that GetPositionForWellName parses.
		/// </summary>
		public string StartDisplayCoordinate { get { return this.Well.Position.Plate.DisplayCoordinate + "." + this.Well.Position.DisplayCoordinate; } }
	}
}
