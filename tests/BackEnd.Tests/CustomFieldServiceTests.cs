/*
 * Exercises CustomFieldService: defining fields per user and target type, refusing taken or
 * reserved labels, choosing which fields are active, deleting fields in use, storing per-contact
 * values and saving the table column layout. Service with fresh set to true gets a unit of work
 * over a new context, so reads reflect what was saved rather than tracked entities. Define adds
 * Date fields for target type 1 as user "u1" and returns their ids.
 */
using Infrastructure.Services.Implementation;
using Infrastructure.Services.UnitOfWorks;
using Models.Dto.CustomField;
using Models.VM;
using Xunit;

namespace BackEnd.Tests
{
    public class CustomFieldServiceTests
    {
        private static CustomFieldService Service(TestDb db, bool fresh = false)
        {
            return new CustomFieldService { UnitOfWork = fresh ? new UnitOfWork(db.NewContext()) : db.UnitOfWork, Mapper = TestDb.Mapper };
        }

        private static async Task<int[]> Define(CustomFieldService service, params string[] names)
        {
            foreach (var name in names)
            {
                Assert.True(await service.Add(new CustomFieldVM { Name = name, Type = "Date", TargetType = 1 }, "u1"));
            }
            // Ids come back in listing order; the tests rely on ids[0] being the first name
            // defined.
            return (await service.GetAllForListing("u1", 1)).Select(x => x.Id).ToArray();
        }

        private static CustomFieldInputVM Input(long id, string? value)
        {
            return new CustomFieldInputVM { CustomFieldsId = id, Value = value };
        }

        /// <summary>
        /// Field, contact-value and display-row counts, read through their own context.
        /// </summary>
        private static (int, int, int) Counts(TestDb db)
        {
            using var read = db.NewContext();
            return (read.CustomFields.Count(), read.ContactCustomFields.Count(), read.CustomFieldTableDisplayFields.Count());
        }

        /// <summary>
        /// Each column is shown as name, "+" when active or "-" when not, then its order number.
        /// </summary>
        private static string Layout(List<CustomFieldTableDisplayFieldsDto> list)
        {
            return string.Join(" ", list.Select(x => $"{x.Name}{(x.IsActive ? "+" : "-")}{x.OrderNo}"));
        }

        [Fact]
        public async Task Job_DefineFillUpdateAndReadBack()
        {
            using var db = new TestDb();
            var service = Service(db);
            var ids = await Define(service, "Birthday", "City");
            Assert.True(await service.Update("Born", true, ids[0], "u1"));
            // An update by a different user returns false and changes nothing; the read-back still
            // shows "Born".
            Assert.False(await service.Update("X", false, ids[0], "u2"));

            Assert.True(await service.AddCustomFieldInputsForContact([Input(ids[0], "1 Jan")], 7));
            // The update overwrites the first field's value and adds a value for the second.
            Assert.True(await service.UpdateCustomFieldInputsForContact([Input(ids[0], "2 Feb"), Input(ids[1], "Pune")], 7));

            var reader = Service(db, true);
            var field = (await reader.GetAllForListing("u1", 1))[0];
            // Type "Date" is read back as "date", and a newly defined field starts inactive.
            Assert.Equal(("Born", "date", true, false), (field.Name, field.Type, field.IsRequired, field.Active));
            var values = await reader.GetAllContactFieldWithValues(7);
            Assert.Equal(["2 Feb", "Pune"], values.OrderBy(x => x.CustomFieldsId).Select(x => x.Value));
        }

        [Fact]
        public async Task CheckDuplicate_RefusesReservedAndTakenLabels()
        {
            using var db = new TestDb();
            var service = Service(db);
            var ids = await Define(service, "Kids");

            // Email, Name and Phone are reserved whatever their case, and an existing label is
            // refused too.
            foreach (var name in new[] { "Email", "NAME", "phone", "Kids" })
            {
                Assert.Equal("Label already exist", Assert.Throws<Exception>(() => service.CheckDuplicate(name, 1, "u1")).Message);
            }
            // The field's own id excludes it. Another target type or another user has its own
            // labels, so both calls pass.
            service.CheckDuplicate("Kids", 1, "u1", ids[0]);
            service.CheckDuplicate("Email", 2, "u1");
            service.CheckDuplicate("Kids", 1, "u2");
        }

        [Fact]
        public async Task MakeActive_ActivatesOnlyTheListed()
        {
            using var db = new TestDb();
            var service = Service(db);
            var ids = await Define(service, "A", "B");

            async Task<(int, int)[]> Activate(CustomFieldsDto[] fields)
            {
                Assert.True(await service.MakeActive(new CustomFieldActiveVM { TargetType = 1, CustomFields = fields }, "u1"));
                // GetAll returns only active fields, each with its saved order number.
                return (await Service(db, true).GetAll("u1", 1)).Select(x => (x.Id, x.OrderNo)).ToArray();
            }

            // Each call replaces the active set: only the listed fields are active, and an empty
            // list deactivates all of them.
            Assert.Equal([(ids[0], 5)], await Activate([new() { Id = ids[0], OrderNo = 5 }]));
            Assert.Equal([(ids[1], 2)], await Activate([new() { Id = ids[1], OrderNo = 2 }]));
            Assert.Empty(await Activate([]));
        }

        [Fact]
        public async Task Delete_RefusesAUsedFieldUnlessForced()
        {
            using var db = new TestDb();
            var service = Service(db);
            var ids = await Define(service, "Kids");
            await service.AddCustomFieldInputsForContact([Input(ids[0], "1 Jan")], 7);
            await service.AddDisplayFieldsCustomFields("u1", 1, [new() { Id = ids[0] }]);

            // A field holding a contact value is refused unless forced; the message counts the
            // contacts.
            Assert.Equal("This custom field is already associated with 1 Contact.",
                (await Assert.ThrowsAsync<Exception>(() => service.Delete(ids[0], "u1", false))).Message);
            Assert.Equal((1, 1, 1), Counts(db));

            // A forced delete also removes the field's contact values and display rows.
            Assert.True(await Service(db, true).Delete(ids[0], "u1", true));
            Assert.Equal((0, 0, 0), Counts(db));
        }

        [Fact]
        public async Task ContactValues_SkipBlankLikeValues()
        {
            using var db = new TestDb();
            var service = Service(db);

            // Empty, whitespace-only, "null" and "undefined" values are all skipped, so only field
            // 6 is stored. No fields are defined here, so the ids do not have to exist.
            Assert.True(await service.AddCustomFieldInputsForContact([Input(1, ""), Input(2, "  "), Input(3, "null"), Input(4, "undefined"), Input(6, "x")], 7));
            Assert.True(await service.UpdateCustomFieldInputsForContact([Input(1, " "), Input(2, "undefined")], 7));

            Assert.Equal([6L], (await Service(db, true).GetAllContactFieldWithValues(7)).Select(x => x.CustomFieldsId));
            Assert.True(await service.UpdateCustomFieldInputsForContact([Input(6, "")], 7));
            // Whether the blank update removed field 6's value or kept it, setting "y" leaves
            // exactly one row.
            Assert.True(await service.UpdateCustomFieldInputsForContact([Input(6, "y")], 7));
            Assert.Equal("y", Assert.Single(await Service(db, true).GetAllContactFieldWithValues(7)).Value);
        }

        [Fact]
        public async Task TableLayout_StaticDefaultsThenSavedOrder()
        {
            using var db = new TestDb();
            var service = Service(db);
            var ids = await Define(service, "A", "B");

            // With no saved layout, the static Name, Email and Phone columns come first and are
            // active at order 1 to 3, and the custom fields follow inactive at 0.
            Assert.Equal("Name+1 Email+2 Phone+3 A-0 B-0", Layout(await service.GetCustomFieldForTableDisplayField("u1", 1)));

            // Negative ids stand for static columns: -3 is Phone and -1 is Name. Order numbers
            // follow list position. The unlisted static Email column is dropped, while the
            // unlisted custom field A stays, inactive at 0.
            await service.AddDisplayFieldsCustomFields("u1", 1, [new() { Id = -3, IsActive = true }, new() { Id = ids[1], IsActive = true }, new() { Id = -1 }]);
            Assert.Equal("Phone+1 B+2 Name-3 A-0", Layout(await Service(db, true).GetCustomFieldForTableDisplayField("u1", 1)));
            // Saving an empty list returns true and brings back the default layout.
            Assert.True(await service.AddDisplayFieldsCustomFields("u1", 1, []));
            Assert.Equal("Name+1 Email+2 Phone+3 A-0 B-0", Layout(await Service(db, true).GetCustomFieldForTableDisplayField("u1", 1)));
        }
    }
}
