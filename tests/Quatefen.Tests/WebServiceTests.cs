using System.Linq;
using System.Threading.Tasks;
using Quatefen.Helpers;
using Quatefen.Models;
using Xunit;

namespace Quatefen.Tests
{
    /// <summary>
    /// The web-service replacement answers as the app's WebHelper reads it.
    /// </summary>
    public class WebServiceTests
    {
        [Fact]
        public async Task SingleItemsListsAndSearchesAnswerAsWebHelperReadsThem()
        {
            Assert.Equal("RS", (await WebHelper.GetSystem(3)).Acr);
            Assert.Equal((3, "Opioids"), ((await WebHelper.GetCat(2, 3)).Id, (await WebHelper.GetSubcat(2, 3, 4)).Title));
            Drug drug = await WebHelper.GetDrug(1, 2, 3, 4);
            Assert.Equal(("Amiodarone", "Very long half-life."), (drug.Title, drug.Miscellaneous));
            Assert.Null(await WebHelper.GetSystem(99));
            Assert.Null(await WebHelper.GetDrug(1, 1, 1, 6));
            Assert.Null(await WebHelper.GetCats(99));

            Assert.Equal(new[] { "Propranolol", "Atenolol", "Salbutamol" }, (await WebHelper.SearchDrugs(0, 0, 0, "OL")).Select(d => d.Title));
            Assert.Equal(new[] { "Salbutamol" }, (await WebHelper.SearchDrugs(3, 0, 0, "ol")).Select(d => d.Title));
            Assert.Equal(2, (await WebHelper.SearchDrugs(1, 1, 1)).Count);
            Assert.Null(await WebHelper.SearchDrugs(2, 0, 0, "ol"));
            Assert.Equal("Antiarrhythmics", (await WebHelper.SearchCats("arrhyth")).Single().Title);
            Assert.Equal("Class III Antiarrhythmics", (await WebHelper.SearchSubcats("arrhyth")).Single().Title);
        }

        [Fact]
        public async Task OnlyTheDataFilesUserLogsInAndPosts()
        {
            Assert.True(await WebHelper.CheckUser("pharmacist", "dose-2026"));
            Assert.False(await WebHelper.CheckUser("pharmacist", "Dose-2026"));
            Assert.False(await WebHelper.CheckUser("nobody", "dose-2026"));

            var drug = new Drug(0, 1, 2, 3) { Title = "Sotalol", Mechansim = Drug.ZipStr("m"), Miscellaneous = Drug.ZipStr("x") };
            Assert.False(await WebHelper.PostDrug(drug, "pharmacist", "wrong"));
            Assert.Equal(0, drug.Id);
            Assert.DoesNotContain(await WebHelper.GetDrugs(1, 2, 3), d => d.Title == "Sotalol");
        }
    }
}
