using System;
using System.Collections.Generic;
using System.Text;

namespace Draviza.Piro.Domain.Validation
{
    /// <summary>
    /// The validation engine: hands out the validator for a kind of model object, bound to the
    /// project that asked for the engine (see <see cref="Project.GetValidationEngine"/>).
    /// </summary>
    public class Validator
    {
        private static readonly Validator _instance = new Validator();

        /// <summary>
        /// Validator type for each model type; a model type without an entry uses the entry of its
        /// nearest base type.
        /// </summary>
        private readonly Dictionary<Type, Type> _validatorTypes = new Dictionary<Type, Type>
        {
            { typeof(Sample), typeof(SampleValidator) },
            { typeof(Mix), typeof(MixValidator) },
            { typeof(StandardDefinition), typeof(StandardValidator) },
            { typeof(DilutionDefinition), typeof(DilutionDefinitionValidator) },
            { typeof(ReactionComponent), typeof(ReactionComponentValidator) },
            { typeof(Segment), typeof(SegmentValidator) },
            { typeof(MixComponent), typeof(MixComponentValidator) },
            { typeof(Reagent), typeof(ReagentValidator) },
            { typeof(Diluent), typeof(DiluentValidator) },
            { typeof(SampleGroup), typeof(SampleGroupValidator) },
            { typeof(NormalizationDefinition), typeof(NormalizationDefinitionValidator) },
            { typeof(FunctionalAreas.StorageDefinition), typeof(StorageDefinitionValidator) },
            { typeof(ReactionDefinition), typeof(ReactionDefinitionValidator) }
        };

        private Project _project;

        private Validator()
        {
        }

        /// <summary>
        /// Gets the engine.
        /// </summary>
        public static Validator Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Gets or sets the project the validators register their messages in.
        /// </summary>
        public Project Project
        {
            get { return _project; }
            set { _project = value; }
        }

        /// <summary>
        /// Gets a new validator for model objects of type <typeparamref name="T"/>.
        /// </summary>
        public IValidator GetValidator<T>()
        {
            return GetValidator(typeof(T));
        }

        /// <summary>
        /// Gets a new validator for the given model object.
        /// </summary>
        public IValidator GetValidatorForObject(ModelBase modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException("modelObject");
            }
            IValidator validator = GetValidator(modelObject.GetType());
            validator.DomainObject = modelObject;
            return validator;
        }

        /// <summary>
        /// Gets a new validator for model objects of the given type. Each call returns a fresh
        /// validator that registers and unregisters its messages in <see cref="Project"/>.
        /// </summary>
        public IValidator GetValidator(Type modelType)
        {
            if (modelType == null)
            {
                throw new ArgumentNullException("modelType");
            }

            Type type = modelType;
            while (type != null && !_validatorTypes.ContainsKey(type))
            {
                type = type.BaseType;
            }
            if (type == null)
            {
                throw new NotSupportedException("There is no validator for objects of type " + modelType.Name + ".");
            }

            IValidator validator = (IValidator)Activator.CreateInstance(_validatorTypes[type]);
            validator.Project = _project;
            validator.ShouldRegisterMessages = true;
            validator.ShouldUnregisterMessages = true;
            return validator;
        }

        /// <summary>
        /// Removes the control characters (line breaks, tabs, backspace, ...) a text box can pass on,
        /// as they cannot be kept in names and ids (project file, reports, exports).
        /// A null string stays null.
        /// </summary>
        public static string RemoveSpecialCharactersFromString(string value)
        {
            if (value == null)
            {
                return null;
            }

            var result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsControl(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
