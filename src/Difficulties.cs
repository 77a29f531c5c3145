/*
 * Collects the chosen difficulty settings, a score factor koeff, and the lowest and highest factor
 * the available options allow. It can be built from the global option table, from the dialog's
 * option rows, or from stored values. The first two start all three factors at 1 and widen the
 * range through _updateMinMax. Koef01 places koeff within that range.
 */
using System.Collections.Generic;
using UnityEngine;

public class Difficulties {
    public List<Difficulty> list;
    public float koeff;
    public float minKoeff;
    public float maxKoeff;

    public Difficulties() {
        koeff = 1;
        minKoeff = 1;
        maxKoeff = 1;
        list = new List<Difficulty>();
        // Each enabled option adds its starting slider value with koeff 0, so koeff stays at 1
        // here.
        foreach ( var oc in SpecialModifiers.Context.difficultyOptions ) {
            if ( oc.enabled ) {
                Difficulty d = new Difficulty {
                    flag = oc.flag,
                    koeff = 0,
                    value = oc.sliderMin + ( oc.sliderMax - oc.sliderMin ) * oc.sliderValue
                };
                list.Add( d );
                _updateMinMax( oc );
            }
        }
    }

    public Difficulties( List<DifficultyOption> optList ) {
        koeff = 1;
        minKoeff = 1;
        maxKoeff = 1;
        list = new List<Difficulty>();
        foreach(DifficultyOption opt in optList) {
            if(opt.optionEnabled.isOn) {
                koeff += opt.difficulty.koeff;
                list.Add( opt.difficulty );
            }
            // The range is widened for every row, switched off or not, while koeff only sums
            // enabled rows.
            _updateMinMax( opt.context );
        }
    }

    public Difficulties( List<Difficulty> list, float koeff, float minKoeff, float maxKoeff) {
        this.koeff = koeff;
        this.minKoeff = minKoeff;
        this.maxKoeff = maxKoeff;

        this.list = new List<Difficulty>( list );
    }

    private void _updateMinMax(DifficultyOptionContext ctx) {
        // Adds the smaller modifier to minKoeff and the larger to maxKoeff: min -0.2 and max 0.5
        // turn 1 and 1 into 0.8 and 1.5. When both modifiers are equal, only maxKoeff grows.
        float delta = Mathf.Abs( ctx.scoreModifierMin - ctx.scoreModifierMax );
        if ( MathHelper.IsZero( delta ) ) {
            maxKoeff += ctx.scoreModifierMax;
        } else if ( ctx.scoreModifierMin < ctx.scoreModifierMax ) {
            minKoeff += ctx.scoreModifierMin;
            maxKoeff += ctx.scoreModifierMax;
        } else {
            maxKoeff += ctx.scoreModifierMin;
            minKoeff += ctx.scoreModifierMax;
        }
    }

    public float Koeff { get { return koeff; } }

    public float Koef01 {
        get {
            if ( Mathf.Abs( maxKoeff - minKoeff ) < 0.0001f ) {
                return 1.0f;
            }
            // Example: koeff 1.15 in the range 0.8..1.5 gives 0.35 / 0.7 = 0.5. The result isn't
            // clamped, so a koeff outside the range gives a value below 0 or above 1.
            return ( koeff - minKoeff ) / ( maxKoeff - minKoeff );
        }
    }

}
