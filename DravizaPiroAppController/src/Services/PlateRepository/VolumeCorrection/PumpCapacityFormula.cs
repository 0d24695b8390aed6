using System;

namespace Draviza.Piro.AppController.Services.PlateRepository.VolumeCorrection
{
	/// <summary>
	/// Holds one pump volume calibration entry read from the calibration XML: which capacity, which
	/// tip plate, which formula and at which dispension step.
	/// </summary>
	public class PumpCapacityFormula
	{
		#region Fields
		/// <summary>
		/// Saves the ID of a caibration volume parameter. IDs are defined in VolumeCorrectionManager.
		/// </summary>
		private string _pumpCapacityId;

		/// <summary>
		/// Saves the Guid of the which got calibrated.
		/// </summary>
		private Guid _tipPlateGuid;

		/// <summary>
		/// Saves a formula which indicates the volume before and after calibraiton.
		/// </summary>
		private string _formulaId;

		/// <summary>
		/// Saves the dispension step
		/// </summary>
		private DispensionStep _dispensionStep;
		#endregion
		/// <summary>
		/// Simple class to save informations about a pump volume calibration stored in the xml calibration files.
		/// </summary>
		/// <param name="pumpCapacityId">ID of the calibration volume. IDs are defined in VolumeCorrectionManager.</param>
		/// <param name="tipPlateGuid">Guid of the tip plate which got calibrated.</param>
		/// <param name="formulaId">Id of a formula which gets used to calibrate the volume.</param>
		/// <param name="dispensionStep">dispensionstep of the tip plate in relation to the well</param>
		public PumpCapacityFormula(string pumpCapacityId, Guid tipPlateGuid, string formulaId, DispensionStep dispensionStep)
		{
			// Values are stored as given; none of the arguments is checked for null or empty.
			_pumpCapacityId = pumpCapacityId;
			_tipPlateGuid = tipPlateGuid;
			_formulaId = formulaId;
			_dispensionStep = dispensionStep;
		}

		#region Public Properties
		/// <summary>
		/// ID of the calibration volume. IDs are defined in VolumeCorrectionManager.
		/// </summary>
		public string PumpCapacityId
		{
			get { return _pumpCapacityId; }
			set { _pumpCapacityId = value; }
		}
		/// <summary>
		/// Guid of the tip plate which got calibrated.
		/// </summary>
		public Guid TipPlateGuid
		{
			get { return _tipPlateGuid; }
			set { _tipPlateGuid = value; }
		}

		/// <summary>
		/// Id of a formula which gets used to calibrate the volume.
		/// </summary>
		public string FormulaId
		{
			get { return _formulaId; }
			set { _formulaId = value; }
		}

		/// <summary>
		/// Gets or sets the dispension step
		/// </summary>
		public DispensionStep DispensionStep
		{
			get { return _dispensionStep; }
			set { _dispensionStep = value; }
		}
		#endregion
	}
}
