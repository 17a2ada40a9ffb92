/*
 * Holds one selectable combination row with its organism, rating and size values, plus two
 * commands that are assigned elsewhere.
 */
using System.Windows.Input;

namespace MiroLix.ViewModels;

public class DataGrop : BaseViewModel
{
    public string DisplayData
    {
        get
        {
            // Variety leads the slash-joined label only when it is non-empty. A null or "" variety
            // gives six segments, such as "O/R/M/C/P/Y"; otherwise there are seven.
            if(Variety == null || Variety == "")
            {
                return $"{this.Organism}/{this.RatingType}/{this.Meethod}/{this.Class}/{this.PhotoType}/{this.Rated}";
            }
            else
            {
                return $"{this.Variety}/{this.Organism}/{this.RatingType}/{this.Meethod}/{this.Class}/{this.PhotoType}/{this.Rated}";
            }
            
        }
    }
    public string Organism { get; set; }

    public string Variety { get; set; }


    public string RatingType { get; set; }

    public string Meethod { get; set; }

    public string Rated { get; set; }

    public string PhotoType { get; set; }

    public string Size { get; set; }
    public string Gs { get; set; }

    public long SampleSize { get; set; }

    public string Class { get; set; }

    public long IdOrganism { get; set; }

    public long Indication { get; set; }

    public string ValueComb { get; set; }

    public ICommand ChangeGsOrganism { get; set; }

    public ICommand SelectCombination { get; set; }
}
