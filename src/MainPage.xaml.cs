/*
 * Turns messages sent from App into navigation: the constructor subscribes to four MessagingCenter
 * topics ("system", "cat", "subcat", "drug") whose payloads carry numeric ids as strings. Each
 * handler parses and checks the ids, loads the records through DataHelper, and pushes the matching
 * view. Because the subscriptions are made in the constructor, messages sent before MainPage
 * exists are not received.
 */
using Xamarin.Forms;
using Quatefen.Views;
using Quatefen.Helpers;

namespace Quatefen
{
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();

            // The sender must be App and the payload a single string. An id that fails to parse or
            // is below 1 drops the message silently, so "0" or "abc" pushes nothing.
            MessagingCenter.Subscribe<App, string>(this, "system", async (sender, sys) =>
            {
                if (!int.TryParse(sys, out int sys_id))
                    return;

                if (sys_id < 1)
                    return;

                var system = await DataHelper.GetSystem(sys_id);
                // Every handler pushes onto the first tab, whose page must be a NavigationPage or
                // the cast throws. The code does not switch tabs itself.
                await ((NavigationPage) Children[0]).PushAsync(new CatsView(system));
            });

            // The payload order is the system id, then the category id; both must be positive.
            MessagingCenter.Subscribe<App, string[]>(this, "cat", async (sender, args) =>
            {
                if (!int.TryParse(args[0], out int sys_id))
                    return;

                if (sys_id < 1)
                    return;

                if (!int.TryParse(args[1], out int cat_id))
                    return;

                if (cat_id < 1)
                    return;

                var system = await DataHelper.GetSystem(sys_id);
                var cat = await DataHelper.GetCat(sys_id, cat_id, false);
                await((NavigationPage)Children[0]).PushAsync(new SubcatsView(system, cat));
            });

            MessagingCenter.Subscribe<App, string[]>(this, "subcat", async (sender, args) =>
            {
                if (!int.TryParse(args[0], out int sys_id))
                    return;

                if (sys_id < 1)
                    return;

                if (!int.TryParse(args[1], out int cat_id))
                    return;

                if (cat_id < 1)
                    return;

                if (!int.TryParse(args[2], out int subcat_id))
                    return;

                if (subcat_id < 1)
                    return;

                var system = await DataHelper.GetSystem(sys_id);
                var subcat = await DataHelper.GetSubcat(sys_id, cat_id, subcat_id, false);
                await ((NavigationPage) Children[0]).PushAsync(new DrugsView(system, subcat));
            });

            // Unlike the other topics, the drug id comes first here, followed by the system,
            // category and subcategory ids.
            MessagingCenter.Subscribe<App, string[]>(this, "drug", async (sender, args) =>
            {
                if (!int.TryParse(args[0], out int drug_id))
                    return;

                if (drug_id < 1)
                    return;

                if (!int.TryParse(args[1], out int sys_id))
                    return;

                if (sys_id < 1)
                    return;

                if (!int.TryParse(args[2], out int cat_id))
                    return;

                if (cat_id < 1)
                    return;

                if (!int.TryParse(args[3], out int subcat_id))
                    return;

                if (subcat_id < 1)
                    return;

                var drug = await DataHelper.GetDrug(drug_id, sys_id, cat_id, subcat_id);
                await ((NavigationPage) Children[0]).PushAsync(new DrugView(drug));
            });
        }
    }
}
