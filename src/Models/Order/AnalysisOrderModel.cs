/*
 * Models the choice of plot ordering as six boolean flags that act like a radio group, together
 * with ValueOrderPlots, a string code for the order that is picked. Turning any flag on turns the
 * others off through their setters and writes that flag's code into ValueOrderPlots. Four of the
 * flags also pass an image file name to ActionShowImage. Turning off one of the five non-plot
 * flags when none of them is left on falls back to plot-number order. All flags compare against
 * their current value first, so assigning an unchanged value does nothing and raises nothing.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.Order;

public class AnalysisOrderModel : NotifyModel
{
    /// <summary>
    /// Starts as "Plot_number", matching the default of IsOrderPlotNumber being true.
    /// </summary>
    private string _valueOrderPlots = "Plot_number";
    /// <summary>
    /// Writes any string without touching the flags, so setting it directly can leave it out of
    /// step with them.
    /// </summary>
    public string ValueOrderPlots { get => _valueOrderPlots; set { _valueOrderPlots = value; OnPropertyChanged("ValueOrderPlots"); } }

    /// <summary>
    /// The backing fields are public; writing one directly skips the exclusivity cascade and every
    /// notification.
    /// </summary>
    public bool _isOrderPlotNumber = true;

    /// <summary>
    /// Turning this on clears the other five flags and resets the code; turning it off only stores
    /// false, which leaves every flag false and ValueOrderPlots unchanged.
    /// </summary>
    public bool IsOrderPlotNumber { get => _isOrderPlotNumber; set {
            if (_isOrderPlotNumber != value)
            {
                _isOrderPlotNumber = value;

                if(_isOrderPlotNumber)
                {
                    IsOrderGrowingTreatmentNumber = false;
                    // Each inner setter already notifies when it really changes a value; the
                    // explicit call here also raises the notification when that setter returned
                    // early because the flag was already false.
                    OnPropertyChanged("IsOrderGrowingTreatmentNumber");

                    IsOrderSerpentineAcross = false;
                    OnPropertyChanged("IsOrderSerpentineAcross");

                    IsOrderSerpentineReplicates = false;
                    OnPropertyChanged("IsOrderSerpentineReplicates");

                    IsOrderReplicates = false;
                    OnPropertyChanged("IsOrderReplicates");

                    IsOrderAcrossBlocks = false;
                    OnPropertyChanged("IsOrderAcrossBlocks");

                    ValueOrderPlots = "Plot_number";
                }
                
                OnPropertyChanged("IsOrderPlotNumber");
            }
        } 
    }

    /// <summary>
    /// Selects treatment-number order; unlike the three serpentine-style and block flags, it shows
    /// no image.
    /// </summary>
    public bool _isOrderGrowingTreatmentNumber = false;

    public bool IsOrderGrowingTreatmentNumber
    {
        get => _isOrderGrowingTreatmentNumber; set
        {
            if (_isOrderGrowingTreatmentNumber != value)
            {
                // The backing field is written before the cascade on purpose: when the cascade
                // clears another flag, that flag's fallback check sees this one as true and does
                // not switch plot number back on.
                _isOrderGrowingTreatmentNumber = value;

                if (_isOrderGrowingTreatmentNumber)
                {
                    // When the plot flag was on, this runs its setter's false path, which only
                    // stores false and notifies, with no further cascade.
                    IsOrderPlotNumber = false;
                    OnPropertyChanged("IsOrderPlotNumber");

                    IsOrderSerpentineAcross = false;
                    OnPropertyChanged("IsOrderSerpentineAcross");

                    IsOrderSerpentineReplicates = false;
                    OnPropertyChanged("IsOrderSerpentineReplicates");

                    IsOrderReplicates = false;
                    OnPropertyChanged("IsOrderReplicates");

                    IsOrderAcrossBlocks = false;
                    OnPropertyChanged("IsOrderAcrossBlocks");

                    ValueOrderPlots = "Treatment_number";
                }
                else
                {
                    // This field was just set false, so the check reads the other four flags; if
                    // all of them are off too, plot-number order is restored.
                    if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                    {
                        // Writes the backing field directly, so IsOrderPlotNumber's setter (and
                        // its own clearing cascade) does not run.
                        _isOrderPlotNumber = true;
                        OnPropertyChanged("IsOrderPlotNumber");
                        ValueOrderPlots = "Plot_number";
                    }
                }

                OnPropertyChanged("IsOrderGrowingTreatmentNumber");
            }
        }
    }

    /// <summary>
    /// Works like the other order flags; for example, switching from treatment order to this one
    /// sets this field true first, so clearing IsOrderGrowingTreatmentNumber does not trigger its
    /// fallback, and ValueOrderPlots ends as "Serpentine_Across".
    /// </summary>
    public bool _isOrderSerpentineAcross = false;

    public bool IsOrderSerpentineAcross
    {
        get => _isOrderSerpentineAcross; set
        {
            if (_isOrderSerpentineAcross != value)
            {
                _isOrderSerpentineAcross = value;

                if (_isOrderSerpentineAcross)
                {
                    IsOrderPlotNumber = false;
                    OnPropertyChanged("IsOrderPlotNumber");

                    IsOrderGrowingTreatmentNumber = false;
                    OnPropertyChanged("IsOrderGrowingTreatmentNumber");

                    IsOrderSerpentineReplicates = false;
                    OnPropertyChanged("IsOrderSerpentineReplicates");

                    IsOrderReplicates = false;
                    OnPropertyChanged("IsOrderReplicates");

                    IsOrderAcrossBlocks = false;
                    OnPropertyChanged("IsOrderAcrossBlocks");

                    ValueOrderPlots = "Serpentine_Across";
                    // Null-conditional, so with no handler assigned the image step is skipped and
                    // the switch still completes.
                    ActionShowImage?.Invoke("sepertentineacross.jpg");
                }
                else
                {
                    // The fallback runs only when this flag was turned off directly, not when
                    // another flag's cascade cleared it, because that flag is already true by
                    // then.
                    if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                    {
                        _isOrderPlotNumber = true;
                        OnPropertyChanged("IsOrderPlotNumber");
                        ValueOrderPlots = "Plot_number";
                    }
                }

                OnPropertyChanged("IsOrderSerpentineAcross");
            }
        }
    }

    /// <summary>
    /// Turning this on clears the other five flags, sets ValueOrderPlots to "Serpentine_Replicates"
    /// and shows its image; turning it off with every other non-plot flag off restores plot-number
    /// order.
    /// </summary>
    public bool _isOrderSerpentineReplicates = false;

    public bool IsOrderSerpentineReplicates
    {
        get => _isOrderSerpentineReplicates; set
        {
            if (_isOrderSerpentineReplicates != value)
            {
                _isOrderSerpentineReplicates = value;

                if (_isOrderSerpentineReplicates)
                {
                    IsOrderPlotNumber = false;
                    OnPropertyChanged("IsOrderPlotNumber");

                    IsOrderGrowingTreatmentNumber = false;
                    OnPropertyChanged("IsOrderGrowingTreatmentNumber");

                    IsOrderSerpentineAcross = false;
                    OnPropertyChanged("IsOrderSerpentineAcross");

                    IsOrderReplicates = false;
                    OnPropertyChanged("IsOrderReplicates");

                    IsOrderAcrossBlocks = false;
                    OnPropertyChanged("IsOrderAcrossBlocks");

                    ValueOrderPlots = "Serpentine_Replicates";
                    // The image is requested only when the flag goes from false to true, never on
                    // clearing it.
                    ActionShowImage?.Invoke("sepertineblocks.jpg");
                }
                else
                {
                    if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                    {
                        _isOrderPlotNumber = true;
                        OnPropertyChanged("IsOrderPlotNumber");
                        ValueOrderPlots = "Plot_number";
                    }
                }

                OnPropertyChanged("IsOrderSerpentineReplicates");
            }
        }
    }

    /// <summary>
    /// Selects "Order_Replicates"; it has the same clear-others, show-image and fallback behaviour
    /// as the other order flags.
    /// </summary>
    public bool _isOrderReplicates = false;

    public bool IsOrderReplicates
    {
        get => _isOrderReplicates; set
        {
            if (_isOrderReplicates != value)
            {
                _isOrderReplicates = value;

                if (_isOrderReplicates)
                {
                    IsOrderPlotNumber = false;
                    OnPropertyChanged("IsOrderPlotNumber");

                    IsOrderGrowingTreatmentNumber = false;
                    OnPropertyChanged("IsOrderGrowingTreatmentNumber");

                    IsOrderSerpentineAcross = false;
                    OnPropertyChanged("IsOrderSerpentineAcross");

                    IsOrderSerpentineReplicates = false;
                    OnPropertyChanged("IsOrderSerpentineReplicates");

                    IsOrderAcrossBlocks = false;
                    OnPropertyChanged("IsOrderAcrossBlocks");

                    ValueOrderPlots = "Order_Replicates";
                    // Runs after ValueOrderPlots is updated, so a handler that reads the code
                    // already sees the new value.
                    ActionShowImage?.Invoke("withinblocks.jpg");
                }
                else
                {
                    if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                    {
                        _isOrderPlotNumber = true;
                        OnPropertyChanged("IsOrderPlotNumber");
                        ValueOrderPlots = "Plot_number";
                    }
                }

                OnPropertyChanged("IsOrderReplicates");
            }
        }
    }

    /// <summary>
    /// The last of the five non-plot flags; each fallback check in this class reads all five of
    /// them, so adding a new flag means extending every one of those conditions.
    /// </summary>
    public bool _isOrderAcrossBlocks = false;

    public bool IsOrderAcrossBlocks
    {
        get => _isOrderAcrossBlocks; set
        {
            if (_isOrderAcrossBlocks != value)
            {
                _isOrderAcrossBlocks = value;

                if (_isOrderAcrossBlocks)
                {
                    IsOrderPlotNumber = false;
                    OnPropertyChanged("IsOrderPlotNumber");

                    IsOrderGrowingTreatmentNumber = false;
                    OnPropertyChanged("IsOrderGrowingTreatmentNumber");

                    IsOrderSerpentineAcross = false;
                    OnPropertyChanged("IsOrderSerpentineAcross");

                    IsOrderSerpentineReplicates = false;
                    OnPropertyChanged("IsOrderSerpentineReplicates");

                    IsOrderReplicates = false;
                    OnPropertyChanged("IsOrderReplicates");

                    ValueOrderPlots = "Across_Blocks";
                    // Passes only a file name; the handler decides how to load and show it.
                    ActionShowImage?.Invoke("accrossblocks.jpg");
                }
                else
                {
                    // With this flag now false, the fallback needs all four other non-plot flags
                    // to be off before it restores plot-number order.
                    if (!IsOrderGrowingTreatmentNumber && !IsOrderSerpentineAcross && !IsOrderSerpentineReplicates && !IsOrderReplicates && !IsOrderAcrossBlocks)
                    {
                        _isOrderPlotNumber = true;
                        OnPropertyChanged("IsOrderPlotNumber");
                        ValueOrderPlots = "Plot_number";
                    }
                }

                OnPropertyChanged("IsOrderAcrossBlocks");
            }
        }
    }

    /// <summary>
    /// Invoked only when a serpentine, replicates or across-blocks flag is turned on; treatment and
    /// plot-number order never call it.
    /// </summary>
    public Action<string> ActionShowImage { get; set; }
}
