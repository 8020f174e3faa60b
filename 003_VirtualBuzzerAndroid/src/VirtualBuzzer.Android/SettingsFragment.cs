/*
 * Settings screen that ties three checkboxes to boolean values in the default shared preferences:
 * keep screen on (default true), force portrait (default false) and play sound effects (default
 * true). Each helper loads the stored value into its checkbox and then writes the checkbox state
 * back on every click. The helpers run after base.OnViewCreated, because each one looks up its
 * checkbox through the fragment's View.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using VirtualBuzzer.Android;

namespace VirtualBuzzer.Android;

public class SettingsFragment : BaseFragment
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        return inflater.Inflate(Resource.Layout.settings, container, false);
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        base.OnViewCreated(view, savedInstanceState);

        HandleKeepScreenOnCheckbox();
        HandleKeepScreenOnPortrait();
        HandleSoundEffectsCheckbox();
    }

    private void HandleKeepScreenOnCheckbox()
    {
        CheckBox checkbox = View.FindViewById<CheckBox>(Resource.Id.CheckBoxKeepScreenOn);
        // The default of true applies until the first click stores a value under this key.
        checkbox.Checked = PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("KeepScreenOn", true);

        checkbox.Click += (sender, eventArgs) =>
        {
            // Click fires after the checkbox has toggled, so Checked holds the new state. Commit
            // writes it synchronously.
            PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutBoolean("KeepScreenOn", checkbox.Checked).Commit();
        };
    }

    private void HandleKeepScreenOnPortrait()
    {
        CheckBox checkbox = View.FindViewById<CheckBox>(Resource.Id.CheckBoxForcePortrait);
        // Unlike the other two settings, force portrait defaults to false.
        checkbox.Checked = PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("ForcePortrait", false);

        checkbox.Click += (sender, eventArgs) =>
        {
            PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutBoolean("ForcePortrait", checkbox.Checked).Commit();
        };
    }
    
    private void HandleSoundEffectsCheckbox()
    {
        CheckBox checkboxSoundFx = View.FindViewById<CheckBox>(Resource.Id.CheckBoxSoundEffects);
        checkboxSoundFx.Checked = PreferenceManager.GetDefaultSharedPreferences(Activity).GetBoolean("PlaySoundEffects", true);

        checkboxSoundFx.Click += (sender, eventArgs) =>
        {
            PreferenceManager.GetDefaultSharedPreferences(Activity).Edit().PutBoolean("PlaySoundEffects", checkboxSoundFx.Checked).Commit();
        };
    }
}
