/*
 * Counts patients and AUR records for project 2 on a background task, then writes the four counts
 * into the Value table under the fixed IDs 21, 23, 24 and 25. Recalculate chooses this path or
 * RecalculateProject1 from the current user's project. The counts are gathered into locals that
 * the lambda captures, and a second context saves them only after the task finishes. Any exception
 * is logged and swallowed, so a failure before saving leaves the stored values unchanged.
 */
using System;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalraLix
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : AURPage
    {
    	#region Project ID Recalculation

    	async Task RecalculateProject2()
    	{
    		int
    			iCount21 = 0,
    			iCount23 = 0,
    			iCount24 = 0,
    			iCount25 = 0;
    		try
    		{
    			// The last sync time is read before the task starts; null means there has been no
    			// sync, which selects the broader "modified since creation" query below.
    			var lastsync = await App.GetLastSyncOrNull();

    			// Recalculate AUR count
    			await Task.Factory.StartNew(() =>
    			{
    				// Start logging time
    				DateTime dtStart = DateTime.Now;
    				App.Logger.Trace("Counting started...");

    				using (var ctx = new AURContext())
    				{
    					// All project-2 patients, with no regard to sync state.
    					iCount21 = ctx.Patients.Where(p =>
    						p.ProjectID == 2
    					).Count();

    					// Patient IDs from changed notes, new unuploaded AURs and changed patients
    					// are merged, so a patient appearing in several sources is counted once,
    					// e.g. patient 7 with an edited note and a new AUR adds 1.
    					if (lastsync.HasValue)
    					{
    						// AURs (or diseases) has been changed since last
    						iCount23 =
    						(
    							from
    								n in ctx.Notes
    								join p in ctx.Patients on n.PatientID equals p.ID

    							where
    								p.ProjectID == 2
    									&& (n.Modified) > (lastsync.Value)

    							select n.PatientID
    						)
    						// Added new AURs
    						.Union
    						(
    							from
    								a in ctx.AURs
    								join p in ctx.Patients on a.PatientID equals p.ID

    							where
    								p.ProjectID == 2
    									&& a.AURID == 0
    										&& !(a.Uploaded ?? false)

    							select a.PatientID
    						)
    						// Patient data has been changed since last
    						.Union
    						(
    							from
    								p in ctx.Patients

    							where
    								p.ProjectID == 2
    									&& p.Modified > lastsync.Value

    							select p.ID
    						)
    						.Distinct()
    						.Count();
    					}
    					else
    					{
    						// AURs (or diseases) has been changed since creation
    						iCount23 =
    						(
    							from
    								n in ctx.Notes
    								join p in ctx.Patients on n.PatientID equals p.ID

    							where
    								p.ProjectID == 2
    									&& (n.Modified) > (n.Date)

    							select n.PatientID
    						)
    						// Added new AURs
    						.Union
    						(
    							from
    								a in ctx.AURs
    								join p in ctx.Patients on a.PatientID equals p.ID

    							where
    								p.ProjectID == 2
    									&& a.AURID == 0
    										&& !(a.Uploaded ?? false)

    							select a.PatientID
    						)
    						.Distinct()
    						.Count();
    					}

    					// AURs with AURID 0 that are not flagged NonAUR; a null NonAUR is included
    					// because the test is != true.
    					iCount24 =
    					(
    						from
    							a in ctx.AURs
    							join p in ctx.Patients on a.PatientID equals p.ID

    						where
    							p.ProjectID == 2
    								&& a.AURID == 0
    									&& a.NonAUR != true

    						select a
    					).Count();

    					// Same set as iCount24, narrowed to Uploaded true; a null Uploaded counts
    					// as not uploaded.
    					iCount25 =
    					(
    						from
    							a in ctx.AURs
    							join p in ctx.Patients on a.PatientID equals p.ID

    						where
    							p.ProjectID == 2
    								&& a.AURID == 0
    									&& a.NonAUR != true
    									&& (a.Uploaded ?? false)

    						select a
    					).Count();
    				}

    				// End logging time
    				var timeSpan = DateTime.Now.Subtract(dtStart);
    				App.Logger.Trace("Counting time: " + timeSpan.ToString("mm\\:ss\\:fff"));
    			});

    			using (var ctx = new AURContext())
    			{
    				// AddOrUpdate matches on ID, so each of the four rows is inserted if missing
    				// or overwritten otherwise.
    				ctx.Value.AddOrUpdate
    				(
    					new Value { ID = 21, IntValue = iCount21, },
    					new Value { ID = 23, IntValue = iCount23, },
    					new Value { ID = 24, IntValue = iCount24, },
    					new Value { ID = 25, IntValue = iCount25, }
    				);
    				ctx.SaveChanges();
    			}

    			App.Logger.Trace(string.Format("Statistics (ProjectID = 2): {0}, {1}, {2}, {3}", iCount21, iCount23, iCount24, iCount25));
    		}
    		catch (Exception ex)
    		{
    			// The exception is not rethrown, so an awaiting caller completes normally.
    			App.Logger.Trace(ex, "PageHome.RecalculateProject2");
    		}
    	}

    	public async Task Recalculate()
    	{
    		// With no signed-in user nothing is recalculated; any project other than 2 uses
    		// RecalculateProject1.
    		if (App.CurrentUser != null)
    		{
    			if (App.CurrentUser.ProjectID == 2)
    				await RecalculateProject2();
    			else await RecalculateProject1();
    		}
    	}

    	#endregion
	}
}
