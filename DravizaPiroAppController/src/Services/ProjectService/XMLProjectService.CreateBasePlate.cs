/*
 * Builds the robot's fixed base plate for a loaded project and exposes the service's dependencies
 * and its schema-validation switch. CreateBasePlate creates the robot from a rectangular outline,
 * places a hard-coded grid of arrestors on that robot's base plate and returns the plate. The
 * write-only properties let the dependencies be assigned from outside, and the fields here hold
 * per-instance settings.
 */
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel.Composition;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Services.Interfaces.XMLProjectTransformationService;
using System.Globalization;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Services.Interfaces.SigningService;
using Draviza.Piro.AppController.Services.SigningService;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.Services.ProjectService
{
	/// <summary>
	/// this class is used to save Projects into Xml or load Projects from Xml
	/// </summary>
	public partial class XMLProjectService : IXMLProjectService
	{
		#region Fields
		/// <summary>
		/// Read from Branding once, when the service instance is created, so later changes to
		/// Branding are not seen by this instance.
		/// </summary>
		private bool _savePlateInformations = Branding.SavePlateInformations;

		/// <summary>
		/// A fixed en-us culture gives number text that does not depend on the machine's culture.
		/// </summary>
		private CultureInfo _enCulture = new CultureInfo("en-us");
		private string _validateError = "";

		/// <summary>
		/// Schema validation is on unless it is switched off through
		/// ShouldValidateXmlAgainstSchema.
		/// </summary>
		private bool _shouldValidateXmlAgainstSchema = true;

		#endregion

		#region Private Methods
		/// <summary>
		/// creates the base plate for the loaded project.
		/// </summary>
		/// <param name="project">loaded Project.</param>
		/// <returns>returns the BasePlate Domain object.</returns>
		private BasePlate CreateBasePlate(Project project)
		{
			//deklaring
			List<Coordinates> coordinates = new List<Coordinates>();
			//creating base plate
			coordinates.Add(new Coordinates(0, 0));
			// The four corners run (0,0), (557000,0), (557000,354000), (0,354000), tracing a
			// 557000 by 354000 rectangle in order around its edge.
			coordinates.Add(new Coordinates(557000, 0));
			coordinates.Add(new Coordinates(557000, 354000));
			coordinates.Add(new Coordinates(0, 354000));

			// The robot is created on the project from this outline, and its BasePlate is the
			// plate returned, so the arrestors added below belong to that robot.
			Robot robot = project.CreateRobot(coordinates);
			BasePlate bp = robot.BasePlate;

			#region arrestors
			// Four rows at y 53000, 148000, 243000 and 312000 each hold eight arrestors as four
			// ReferencePoint/SnapPoint pairs. Each pair is 118500 wide (14000 to 132500), and the
			// pairs start 137500 apart (14000, 151500, 289000, 426500), giving 32 arrestors in
			// all.
			bp.CreateArrestor(14000, 53000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(132500, 53000, ArrestorType.SnapPoint);
			bp.CreateArrestor(151500, 53000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(270000, 53000, ArrestorType.SnapPoint);
			bp.CreateArrestor(289000, 53000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(407500, 53000, ArrestorType.SnapPoint);
			bp.CreateArrestor(426500, 53000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(545000, 53000, ArrestorType.SnapPoint);
			bp.CreateArrestor(14000, 148000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(132500, 148000, ArrestorType.SnapPoint);
			bp.CreateArrestor(151500, 148000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(270000, 148000, ArrestorType.SnapPoint);
			bp.CreateArrestor(289000, 148000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(407500, 148000, ArrestorType.SnapPoint);
			bp.CreateArrestor(426500, 148000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(545000, 148000, ArrestorType.SnapPoint);
			bp.CreateArrestor(14000, 243000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(132500, 243000, ArrestorType.SnapPoint);
			bp.CreateArrestor(151500, 243000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(270000, 243000, ArrestorType.SnapPoint);
			bp.CreateArrestor(289000, 243000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(407500, 243000, ArrestorType.SnapPoint);
			bp.CreateArrestor(426500, 243000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(545000, 243000, ArrestorType.SnapPoint);
			bp.CreateArrestor(14000, 312000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(132500, 312000, ArrestorType.SnapPoint);
			bp.CreateArrestor(151500, 312000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(270000, 312000, ArrestorType.SnapPoint);
			bp.CreateArrestor(289000, 312000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(407500, 312000, ArrestorType.SnapPoint);
			bp.CreateArrestor(426500, 312000, ArrestorType.ReferencePoint);
			bp.CreateArrestor(545000, 312000, ArrestorType.SnapPoint);
			#endregion

			return bp;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// These setters are write-only: the service receives its collaborators here, and none can
		/// be read back through these properties.
		/// </summary>
		public IXMLProjectTransformationService XmlProjectTransformationService
		{
			set { _xmlProjectTransformationService = value; }
		}

		public IPlateRepository PlateRepository
		{
			set { _plateRepository = value; }
		}

		public IApplicationController ApplicationController
		{
			set { _applicationController = value; }
		}

		public XmlSigningService XmlSigningService
		{
			set { _xmlSigningService = value; }
		}


		public bool ShouldValidateXmlAgainstSchema
		{
			get { return _shouldValidateXmlAgainstSchema; }
			set { _shouldValidateXmlAgainstSchema = value; }
		}

		#endregion
	}
}
