/*
 * Boss version of EnemyHealth that mirrors health on a UI bar and, on death, stops the boss's
 * attacks and kills its paws.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalHealth : EnemyHealth {
    [Header("Final boss")]
    [SerializeField] FinalBoss bossController;
    [SerializeField] Image healthBar;

    protected override void CheckHealth() {
        healthBar.fillAmount = currentHealth / totalHealth;
        
        base.CheckHealth();
    }

    protected override void Dead() {
        base.Dead();
        bossController.DeadMeat();
    }

    public override void KillMyself() {
        base.KillMyself();
    }
}
