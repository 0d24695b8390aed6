/*
 * Each test builds a project with one plate through TestDeck and adds functional areas, whose
 * positions create the content objects to check. It then gets the validator for one content type
 * from the project's validation engine. ValidateProperty checks a proposed value for a named
 * property, and Validate checks the object as it stands. Both register their messages in the
 * project and unregister ones that no longer apply, which FindValidationMessages and HasErrors
 * then show. An info alone leaves HasErrors false. Each test ends by mending the input and
 * checking that the object's messages are gone and HasErrors is false again.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain.Validation;
using Xunit;

namespace Draviza.Piro.Domain.Tests
{
    /// <summary>
    /// The validators register their messages in the project on wrong input and drop them when the
    /// input is mended; Project.HasErrors follows the registered errors.
    /// </summary>
    public class ValidationTests
    {
        [Fact]
        public void SampleValidator_RegistersNameAndIdErrors_AndDropsThemWhenMended()
        {
            PCRSetup project = TestDeck.CreateProjectWithPlate(out FluidPlate plate);
            var sampleArea = project.CreateFunctionalArea<SampleArea>();
            // Each added position creates one content object in ContentList, and the casts rely on
            // both being samples.
            sampleArea.AddPosition(plate.Positions[0]);
            sampleArea.AddPosition(plate.Positions[1]);
            var first = (Sample)sampleArea.ContentList[0];
            var second = (Sample)sampleArea.ContentList[1];

            // Adding a sample validates it: without an id it only gets an info.
            ValidationMessage info = Assert.Single(project.FindValidationMessages(first));
            Assert.Equal(Notification.Sample_NoId, info.NotificationToken);
            Assert.Equal(NotificationType.Info, info.NotificationType);
            Assert.False(project.HasErrors);

            // Editing the name: an empty name with an empty id is an error until a name is given.
            IValidator validator = project.GetValidationEngine().GetValidator<Sample>();
            // The returned message is the one registered for first, so it counts toward HasErrors.
            // At this point first has no id, which is why an empty name gives the name-and-id
            // error.
            ValidationMessage error = validator.ValidateProperty("DisplayName", "", first);
            Assert.Equal(Notification.NameAndIdMustNotBeEmpty, error.NotificationToken);
            Assert.Contains(error, project.FindValidationMessages(first));
            Assert.True(project.HasErrors);

            // A valid name returns null and unregisters the name error, while the info about the
            // missing id stays.
            Assert.Null(validator.ValidateProperty("DisplayName", "Patient A", first));
            Assert.Equal(new[] { Notification.Sample_NoId }, Tokens(project.FindValidationMessages(first)));
            Assert.False(project.HasErrors);

            // The same name and id as another sample: both are errors until the id differs.
            first.Id = "S1";
            second.Id = "S1";
            // Only the case differs from first's name, yet NameNotUnique follows, so names are
            // compared without case.
            second.DisplayName = first.DisplayName.ToUpper();
            // Validate checks the whole object and registers both messages. Its return value is
            // not used here.
            validator.Validate(second);
            // The messages are sorted by token so the assertion does not depend on registration
            // order. The expected order follows the enum values of Notification.
            Assert.Equal(new[] { Notification.NameNotUnique, Notification.Sample_IdNotUnique },
                         Tokens(project.FindValidationMessages(second).OrderBy(m => m.NotificationToken)));
            Assert.All(project.FindValidationMessages(second), m => Assert.Equal(NotificationType.Error, m.NotificationType));
            Assert.True(project.HasErrors);

            // Keeping the name message drops the id message, though both are errors.
            ValidationMessage nameMessage = project.FindValidationMessages(second).Single(m => m.NotificationToken == Notification.NameNotUnique);
            // After this call second keeps only nameMessage. The id message goes even though it is
            // an error too.
            project.UnregisterAllValidationMessagesExcept(nameMessage);
            Assert.Equal(new[] { nameMessage }, project.FindValidationMessages(second));

            // Second still carries the upper-cased name, so a different id alone clears the name
            // message as well. With an id set, no Sample_NoId info appears either.
            second.Id = "S2";
            Assert.Null(validator.Validate(second));
            Assert.Empty(project.FindValidationMessages(second));
            Assert.False(project.HasErrors);
        }

        [Fact]
        public void MixValidator_RegistersVolumeAndNameErrors_AndDropsThemWhenMended()
        {
            PCRSetup project = TestDeck.CreateProjectWithPlate(out FluidPlate plate);
            var sampleArea = project.CreateFunctionalArea<SampleArea>();
            sampleArea.AddPosition(plate.Positions[0]);
            Sample sample = (Sample)sampleArea.ContentList[0];
            var mixArea = project.CreateFunctionalArea<MixArea>();
            // Positions 12 and 13 create the two mixes. Each is validated when added and starts
            // with the volume error.
            mixArea.AddPosition(plate.Positions[12]);
            mixArea.AddPosition(plate.Positions[13]);
            var mix = (Mix)mixArea.ContentList[0];
            var other = (Mix)mixArea.ContentList[1];

            // A new mix has no volume per reaction yet: adding it registers the error.
            Assert.Contains(project.FindValidationMessages(mix),
                            m => m.NotificationToken == Notification.Mix_InvalidVolumePerReaction && m.NotificationType == NotificationType.Error);
            Assert.True(project.HasErrors);

            IValidator validator = project.GetValidationEngine().GetValidator<Mix>();
            // The volumes are set directly, and Validate then re-checks each mix and returns null
            // once nothing is wrong.
            mix.VolumePerReaction = 20000;
            other.VolumePerReaction = 20000;
            Assert.Null(validator.Validate(mix));
            Assert.Null(validator.Validate(other));
            // This looks across the whole project, including the sample, whose missing-id message
            // is only an info.
            Assert.DoesNotContain(project.GetValidationMessages(), m => m.NotificationType == NotificationType.Error);
            Assert.False(project.HasErrors);

            // Editing: a volume of 0, the name of another mix (in other case), then the name of a
            // sample (found through ValidateDisplayNameBase) replacing the first name error.
            Assert.Equal(Notification.Mix_InvalidVolumePerReaction, validator.ValidateProperty("VolumePerReaction", 0, mix).NotificationToken);
            // Another mix's name in upper case collides, so mix names are compared without case.
            Assert.Equal(Notification.NameNotUnique, validator.ValidateProperty("DisplayName", other.DisplayName.ToUpper(), mix).NotificationToken);
            // A sample's name collides with a mix's name, so uniqueness is checked across both
            // kinds of content.
            ValidationMessage sampleName = validator.ValidateProperty("DisplayName", sample.DisplayName, mix);
            Assert.Equal(Notification.NameNotUnique, sampleName.NotificationToken);
            // Only one NameNotUnique remains after the two name edits, beside the volume error
            // from the first edit.
            Assert.Equal(new[] { Notification.NameNotUnique, Notification.Mix_InvalidVolumePerReaction },
                         Tokens(project.FindValidationMessages(mix).OrderBy(m => m.NotificationToken)));
            Assert.True(project.HasErrors);

            // Mending the volume clears only its own message. The name error keeps HasErrors true.
            Assert.Null(validator.ValidateProperty("VolumePerReaction", 25000, mix));
            Assert.True(project.HasErrors);
            Assert.Null(validator.ValidateProperty("DisplayName", "Master mix", mix));
            Assert.Empty(project.FindValidationMessages(mix));
            Assert.False(project.HasErrors);
        }

        [Fact]
        public void StandardSegmentAndDilutionValidators_RegisterErrors_AndDropThemWhenMended()
        {
            PCRSetup project = TestDeck.CreateProjectWithPlate(out FluidPlate plate);
            var sampleArea = project.CreateFunctionalArea<SampleArea>();
            sampleArea.AddPosition(plate.Positions[0]);
            sampleArea.AddPosition(plate.Positions[1]);
            foreach (Sample sample in sampleArea.ContentList)
            {
                sample.Concentration = 2.5;
            }
            var group = new SampleGroup { DisplayName = "Group" };
            sampleArea.AddPositionGroup(group);
            // The group spans positions 0 and 1, that is, both samples.
            group.AddPositionRange(plate.Positions.Take(2));

            var standardArea = project.CreateFunctionalArea<StandardArea>();
            var standards = new List<StandardDefinition>();
            for (int i = 0; i < 2; i++)
            {
                // Each standard gets its own position, 24 or 25, and a group holding just that
                // position.
                standardArea.AddPosition(plate.Positions[24 + i]);
                var standard = new StandardDefinition { DisplayName = "Standard " + (i + 1) };
                standardArea.AddPositionGroup(standard);
                standard.AddPosition(plate.Positions[24 + i]);
                standards.Add(standard);
            }

            var dilutionArea = project.CreateFunctionalArea<DilutionArea>();
            // Both dilutions are built on the same sample group and differ only by name.
            var dilution = new DilutionDefinition(group) { DisplayName = "Dilution 1" };
            dilutionArea.AddPositionGroup(dilution);
            dilutionArea.AddPositionGroup(new DilutionDefinition(group) { DisplayName = "Dilution 2" });

            // The two segments cover positions 36–47 and 48–59. They then get ids that differ from
            // each other and from the plate id.
            Segment segment = plate.CreateSegment(plate.Positions.Skip(36).Take(12));
            Segment otherSegment = plate.CreateSegment(plate.Positions.Skip(48).Take(12));
            segment.Id = "Strip 1";
            otherSegment.Id = "Strip 2";
            plate.PlateId = "Plate 1";
            // The setup alone leaves no error.
            Assert.False(project.HasErrors);

            // Standard: empty name, then the name of the other standard.
            IValidator standardValidator = project.GetValidationEngine().GetValidator<StandardDefinition>();
            // A name of a single space counts as empty.
            Assert.Equal(Notification.Standard_NoName, standardValidator.ValidateProperty("DisplayName", " ", standards[0]).NotificationToken);
            Assert.True(project.HasErrors);
            // The lower-case name matches "Standard 2". The empty-name message is replaced, not
            // kept beside it.
            Assert.Equal(Notification.NameNotUnique, standardValidator.ValidateProperty("DisplayName", "standard 2", standards[0]).NotificationToken);
            Assert.Equal(new[] { Notification.NameNotUnique }, Tokens(project.FindValidationMessages(standards[0])));
            Assert.Null(standardValidator.ValidateProperty("DisplayName", "Standard A", standards[0]));
            Assert.Empty(project.FindValidationMessages(standards[0]));
            Assert.False(project.HasErrors);

            // Segment: the id of another segment, and the id of its plate.
            IValidator segmentValidator = project.GetValidationEngine().GetValidator<Segment>();
            // The id differs from the other segment's only by case, and exactly one DuplicateId
            // message results.
            segment.Id = "STRIP 2";
            segmentValidator.Validate(segment);
            ValidationMessage duplicate = Assert.Single(project.FindValidationMessages(segment));
            Assert.Equal(Notification.DuplicateId, duplicate.NotificationToken);
            Assert.True(project.HasErrors);
            // Segment ids are also compared, without case, to the plate id.
            Assert.Equal(Notification.DuplicateId, segmentValidator.ValidateProperty("Id", "plate 1", segment).NotificationToken);
            segment.Id = "Strip 3";
            // The segment validator returns an empty collection here where the sample and mix
            // validators return null.
            Assert.Empty(segmentValidator.Validate(segment));
            Assert.Empty(project.FindValidationMessages(segment));
            Assert.False(project.HasErrors);

            // Dilution: the name of the other dilution and a usable volume of 0.
            IValidator dilutionValidator = project.GetValidationEngine().GetValidator<DilutionDefinition>();
            // Two faults are set at once. The expected tokens are not sorted, so this relies on
            // the name message being registered first.
            dilution.DisplayName = "DILUTION 2";
            dilution.TotalUsableVolume = 0;
            dilutionValidator.Validate(dilution);
            Assert.Equal(new[] { Notification.NameNotUnique, Notification.InvalidHumanReadableDilutionRatio_SampleVolumeWillBeTooLow },
                         Tokens(project.FindValidationMessages(dilution)));
            Assert.True(project.HasErrors);

            dilution.DisplayName = "Dilution A";
            dilution.TotalUsableVolume = 10000;
            dilutionValidator.Validate(dilution);
            Assert.Empty(project.FindValidationMessages(dilution));
            Assert.False(project.HasErrors);
        }

        [Fact]
        public void ReactionComponentValidator_RegistersVolumeZero_AndDropsItWhenMended()
        {
            PCRSetup project = TestDeck.CreateProjectWithPlate(out FluidPlate plate);
            var mixArea = project.CreateFunctionalArea<MixArea>();
            mixArea.AddPosition(plate.Positions[12]);
            var mix = (Mix)mixArea.ContentList[0];
            // Validating after the volume is set clears the error the new mix got when it was
            // added, so the reaction part starts without errors.
            mix.VolumePerReaction = 20000;
            project.GetValidationEngine().GetValidator<Mix>().Validate(mix);

            var reactionArea = project.CreateFunctionalArea<ReactionArea>();
            var reaction = new ReactionDefinition { DisplayName = "Reaction 1" };
            reactionArea.AddPositionGroup(reaction);
            var component = new ReactionComponent { Source = mix };
            // Adding the component takes its volume from the mix's VolumePerReaction, 20000, as
            // the next assertion checks.
            reaction.AddComponent(component);
            Assert.Equal(20000, component.Volume);
            Assert.Empty(project.FindValidationMessages(component));
            Assert.False(project.HasErrors);

            IValidator validator = project.GetValidationEngine().GetValidator<ReactionComponent>();
            component.Volume = 0;
            validator.Validate(component);
            // A volume of 0 gives the missing-volume error together with the mismatch warning
            // against the mix's 20000.
            Assert.Equal(new[] { Notification.ReactionComponent_NoVolume, Notification.ReactionComponent_MixVolumeDefaultMismatch },
                         Tokens(project.FindValidationMessages(component)));
            // The types come out in the same order as the tokens above: the error first, then the
            // warning.
            Assert.Equal(new[] { NotificationType.Error, NotificationType.Warning },
                         project.FindValidationMessages(component).Select(m => m.NotificationType).ToArray());
            Assert.True(project.HasErrors);

            // Restoring 20000 clears both messages, and Validate returns null.
            component.Volume = 20000;
            Assert.Null(validator.Validate(component));
            Assert.Empty(project.FindValidationMessages(component));
            Assert.False(project.HasErrors);
        }

        /// <summary>
        /// The tokens keep the order of the messages given, so callers sort first wherever
        /// registration order is not fixed.
        /// </summary>
        private static Notification[] Tokens(IEnumerable<ValidationMessage> messages)
        {
            return messages.Select(m => m.NotificationToken).ToArray();
        }
    }
}
