/*
 * Decor that drives the global black background and speed-line effects through MainVFX when a
 * world is spawned, visited or left.
 */
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class WorldQuestionSpecialDecor : Decor
{
    public override void SpawnInstant(){
        MainVFX.instance.SetBlackBG(true,true);
        MainVFX.instance.PlaySpeedLines(true,true);
    }
    public override void Spawn(World world = null, float bonusDelay = 0){
        MainVFX.instance.SetBlackBG(true,false);
        MainVFX.instance.PlaySpeedLines(false,true);

        // Re-enables both effects fully after the inherited delay plus bonusDelay; the final true
        // makes the delayed call ignore Time.timeScale.
        DOVirtual.DelayedCall(delay + bonusDelay,()=>{
            MainVFX.instance.SetBlackBG(true,true);
            MainVFX.instance.PlaySpeedLines(true,true);
        },true);
    }
    public override void Leave(World world = null){
        MainVFX.instance.PlaySpeedLines(false,true);
    }
    public override void Visit(World world = null){
        MainVFX.instance.PlaySpeedLines(true,true);
        MainVFX.instance.SetBlackBG(true,true);
    }
}
